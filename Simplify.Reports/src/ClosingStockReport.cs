/*
 * Turns inventory data into HTML stock reports. Prepare picks a builder by report id, and each
 * builder fills an HTML template from Resources with the company header, per-item rows and totals.
 * The stock builders start from active Items in name order. They then overlay four per-item
 * quantity sums read over a date window (purchases, sales, purchase returns and sales returns)
 * before choosing which rows to print. ProductHistoryReport instead lists one product's invoices
 * in four sections. ClosingStockBalances and GetProductCurrentStock return similar figures as data
 * rather than HTML, and nothing is kept between calls.
 */
using Simplify.Core.DataHelpers;
using Simplify.Core.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Simplify.Reports
{
    /// <summary>
    /// Has no fields, so an instance only gives access to Prepare and the private builders. The two
    /// static helpers need no instance, and every call reads the database afresh.
    /// </summary>
    public class ClosingStockReport
    {
        /// <summary>
        /// Returns the finished HTML of one report, chosen by ReportTypeId, over the from–upto
        /// window. filterValue matters only to ids 55, 66 and 77: for 55 and 66 it must equal an
        /// item's Manufacturer or Category, and for 77 it names the product. Every builder except
        /// BestToBadStockReport replaces from with the profile's fiscal date, so the from passed
        /// here is not always the start that is used.
        /// </summary>
        public string Prepare(int ReportTypeId, DateTime from, DateTime upto, string filterValue = "")
        {
            // Holds the empty string that is returned when ReportTypeId matches none of the cases
            // below.
            string data = "";

            // Each case returns straight away. Ids 1, 55 and 66 share one builder, which is given
            // the id again so it can pick the title and the item filter. Every other id maps to
            // its own builder.
            switch (ReportTypeId)
            {
                case 1:     // Stock Report
                case 55:    // Manufacturer-wise Stock Report
                case 66:    // Category-wise Stock Report
                    return StockReport(from, upto, ReportTypeId, filterValue);

                case 77:    // Product History Report
                    // Passes filterValue on as the product key. The row links built by the stock
                    // reports carry an item Id, which ProductHistoryReport also accepts as that
                    // key.
                    return ProductHistoryReport(from, upto, filterValue);

                case 2:     // Best-to-Bad Stock Report
                    // Ids 2 to 6 take no filterValue, so anything passed with them is ignored.
                    return BestToBadStockReport(from, upto);

                case 3:     // Empty Stock Report
                    return EmptyStockReport(from, upto);

                case 4:     // Negative Stock Report
                    return NegativeStockReport(from, upto);

                case 5:     // Positive Stock Report
                    return PositiveStockReport(from, upto);

                case 6:     // Expiring Stock Report
                    return ExpiringStockReport(from, upto);
            }

            return data;
        }

        /// <summary>
        /// Gives every active item (Status 1, in name order) with its opening quantity and its
        /// purchase, sale and return totals for invoices dated from through upto, both ends
        /// included at the times given. Unlike the HTML builders, it keeps the from passed in and
        /// prints nothing. It also returns items whose figures are all zero. Items with no matching
        /// invoices keep whatever values the Stock initializer left in the movement fields.
        /// </summary>
        public static List<Stock> ClosingStockBalances(DateTime from, DateTime upto)
        {
            List<Stock> l = new List<Stock>();

            // Every active item gets its entry here first, so the query rows below only fill in
            // figures. An ItemsId that appears in a query but is not in this list finds no entry
            // and is ignored.
            foreach (Items i in Database.GetList<Items>().Where(a => a.Status == 1).OrderBy(a => a.Name).ToList())
            {
                // LastPrice starts as the item's OpeningStockValue. It is overwritten by the
                // average purchase rate only when the item has purchases in the window.
                l.Add(new Stock() { Id = i.Id, HSNCode = i.HSNSAC, Name = i.Name, Opening = i.OpeningStockQuantity, UoM = i.Unit, LastPrice=i.OpeningStockValue });
            }

            // Returns one row per ItemsId with the summed quantity and a plain average of the
            // rates. With the RIGHT JOIN, a purchase header that has no detail lines still gives a
            // row with a NULL ItemsId, and all such headers fall into one NULL group. Example:
            // lines of qty 4 at rate 10 and qty 6 at rate 20 give Total 10 and Price 15, the
            // average of the two rates rather than 16 weighted by quantity.
            foreach (IDataRecord r in Database.Query(string.Format("SELECT ItemsId, SUM(Quantity) AS Total, AVG(Rate) as Price FROM PurchaseDetails A RIGHT JOIN Purchases B ON B.Id=A.PurchaseId WHERE B.InvoiceDate>='{0}' AND B.InvoiceDate<='{1}' GROUP BY ItemsId", from.ToString("yyyy-MM-dd HH:mm:ss"), upto.ToString("yyyy-MM-dd HH:mm:ss"))))
            {
                // Passes over the NULL group described above before the id is converted.
                if (r[0] != DBNull.Value)
                {
                    // Convert.ToInt32 accepts the id in whatever numeric type the provider
                    // returns. The sale and return loops below unbox with (int), which needs the
                    // value to be a boxed Int32.
                    var item = l.Where(a => a.Id == Convert.ToInt32(r[0])).FirstOrDefault();

                    if (item != null)
                    {
                        // Plain assignment is enough because GROUP BY ItemsId gives at most one
                        // row per item. The (decimal) unbox needs SUM(Quantity) and AVG(Rate) to
                        // come back as boxed decimals.
                        item.Purchases = (decimal)r[1];
                        item.LastPrice = (decimal)r[2];
                    }
                }
            }

            // Reads sales in the same window. Only the quantity is summed, because sales play no
            // part in LastPrice.
            foreach (IDataRecord r in Database.Query(string.Format("SELECT ItemsId, SUM(Quantity) AS Total FROM SaleDetails A RIGHT JOIN Sales B ON B.Id=A.SalesId WHERE B.InvoiceDate>='{0}' AND B.InvoiceDate<='{1}' GROUP BY ItemsId", from.ToString("yyyy-MM-dd HH:mm:ss"), upto.ToString("yyyy-MM-dd HH:mm:ss"))))
            {
                if (r[0] != DBNull.Value)
                {
                    var item = l.Where(a => a.Id == (int)r[0]).FirstOrDefault();

                    if (item != null)
                    {
                        item.Sales = (decimal)r[1];
                    }
                }
            }

            // Reads purchase returns in the window. They are stored in their own field and are not
            // netted against Purchases here.
            foreach (IDataRecord r in Database.Query(string.Format("SELECT ItemsId, SUM(Quantity) AS Total FROM PurchaseReturnDetails A RIGHT JOIN PurchasesReturn B ON B.Id=A.PurchasesReturnId WHERE B.InvoiceDate>='{0}' AND B.InvoiceDate<='{1}' GROUP BY ItemsId", from.ToString("yyyy-MM-dd HH:mm:ss"), upto.ToString("yyyy-MM-dd HH:mm:ss"))))
            {
                if (r[0] != DBNull.Value)
                {
                    var item = l.Where(a => a.Id == (int)r[0]).FirstOrDefault();

                    if (item != null)
                    {
                        item.PurchaseReturns = (decimal)r[1];
                    }
                }
            }

            // Reads sales returns in the window, which are likewise kept in their own field.
            foreach (IDataRecord r in Database.Query(string.Format("SELECT ItemsId, SUM(Quantity) AS Total FROM SaleReturnDetails A RIGHT JOIN SalesReturn B ON B.Id=A.SalesReturnId WHERE B.InvoiceDate>='{0}' AND B.InvoiceDate<='{1}' GROUP BY ItemsId", from.ToString("yyyy-MM-dd HH:mm:ss"), upto.ToString("yyyy-MM-dd HH:mm:ss"))))
            {
                if (r[0] != DBNull.Value)
                {
                    var item = l.Where(a => a.Id == (int)r[0]).FirstOrDefault();

                    if (item != null)
                    {
                        item.SalesReturns = (decimal)r[1];
                    }
                }
            }

            // The list keeps the name order of the first loop, and no item is dropped for having
            // no movement.
            return l;
        }

        /// <summary>
        /// Builds the closing stock report for ids 1, 55 and 66. The window runs from the profile's
        /// fiscal date to upto, and opening quantities come straight from the item record. Items
        /// with zero opening and no movement in the window are left out. For 55 and 66, only items
        /// whose Manufacturer or Category equals filterValue are listed, and that value is shown as
        /// a heading.
        /// </summary>
        private string StockReport(DateTime from, DateTime upto, int ReportType, string filterValue)
        {
            // The template is read from Resources as one string. Its <repeat> block becomes the
            // per-item row template (repeat), and the rows built from it are put in at the end
            // where <BASEREPEAT> stands in html.
            string data = Resources.closingstock.ToString();
            string html = ReportHelpers.GetBase(data, "<repeat>", "</repeat>");
            string repeat = ReportHelpers.GetString(data, "<repeat>", "</repeat>");
            // Reads the first PROFILE row for the company header, and the next line finds the
            // States row matching its StateId. Both are read field by field below, so this report
            // needs a PROFILE row whose StateId has a matching States row.
            Profile profile = Database.Result<Profile>(Database.Query("SELECT TOP 1 * FROM PROFILE")).FirstOrDefault();
            States state = States.GetData(Database.Select(new States() { Id = profile.StateId }).FirstOrDefault());

            // Chooses the title text for {{TYPE}} from the report id. Any id other than 55 and 66
            // gets the plain closing title.
            if (ReportType == 55)         // Manufacturer-wise Closing
            {
                html = html.Replace("{{TYPE}}", "Manufacturer-wise Closing ");
            }
            else if (ReportType == 66)    // Category-wise Closing
            {
                html = html.Replace("{{TYPE}}", "Category-wise Closing ");
            }
            else
            {
                html = html.Replace("{{TYPE}}", "Closing ");
            }

            // String.Replace returns a new string and replaces every occurrence of the
            // placeholder. This is why html is reassigned after each call.
            html = html.Replace("{{PATH}}", ReportHelpers.GetPath());

            // Fills the company header. The same twelve placeholders are filled the same way in
            // every builder of this class.
            html = html.Replace("{{COMPANY}}", profile.Name);
            html = html.Replace("{{ADDRESS}}", profile.Address);
            html = html.Replace("{{CITY}}", profile.City);
            html = html.Replace("{{PIN}}", profile.Pincode);
            html = html.Replace("{{STATE}}", state.Name);
            html = html.Replace("{{PHONE}}", profile.Phone);
            html = html.Replace("{{FAX}}", profile.Fax);
            html = html.Replace("{{MOBILE}}", profile.Mobile);
            html = html.Replace("{{EMAIL}}", profile.Email);
            html = html.Replace("{{WEBSITE}}", profile.Website);
            html = html.Replace("{{STATECODE}}", state.Code);
            html = html.Replace("{{GSTIN}}", profile.GSTin);

            // From here on the window starts at the profile's fiscal date, whatever from the
            // caller passed. This happens after the header and before every query and link that
            // reads from.
            from = profile.Fiscal;

            // Only the filtered reports show the filter value, wrapped in an h1 heading. The other
            // ids blank the placeholder.
            if (ReportType == 55 || ReportType == 66)    // Manufacturer-wise / Category-wise Closing
            {
                html = html.Replace("{{FILTERVALUE}}", "<h1>" + filterValue + "</h1>");
            }
            else
            {
                html = html.Replace("{{FILTERVALUE}}", "");
            }

            // {{STARTDATE}} is blanked here, so only the upto date is printed.
            // BestToBadStockReport prints a start date instead.
            html = html.Replace("{{STARTDATE}}", "");
            html = html.Replace("{{UPTO}}", upto.ToString("dd-MM-yyyy"));

            string inner = "";

            List<Stock> l = new List<Stock>();
            // Takes the active items (Status 1) in name order. The manufacturer or category filter
            // is applied to this list before the Stock entries are built, so filtered-out items
            // never receive figures from the queries.
            List<Items> li = Database.GetList<Items>().Where(a => a.Status == 1).OrderBy(a => a.Name).ToList();

            if (ReportType == 55)         // Manufacturer-wise Closing
            {
                // Uses exact, case-sensitive string equality. A filterValue that differs only in
                // case or spacing matches no item, and the report then has no rows.
                li = li.Where(a => a.Manufacturer == filterValue).ToList();
            }
            else if (ReportType == 66)    // Category-wise Closing
            {
                li = li.Where(a => a.Category == filterValue).ToList();
            }

            foreach (Items i in li)
            {
                l.Add(new Stock() { Id = i.Id, HSNCode = i.HSNSAC, Name = i.Name, Opening = i.OpeningStockQuantity, UoM = i.Unit, LastPrice = i.OpeningStockValue });
            }

            // The four queries below match those in ClosingStockBalances, but they start at the
            // fiscal date. upto keeps its own time of day here, while the row links below stretch
            // it to 23:59:59.
            foreach (IDataRecord r in Database.Query(string.Format("SELECT ItemsId, SUM(Quantity) AS Total, AVG(Rate) as Price FROM PurchaseDetails A RIGHT JOIN Purchases B ON B.Id=A.PurchaseId WHERE B.InvoiceDate>='{0}' AND B.InvoiceDate<='{1}' GROUP BY ItemsId", from.ToString("yyyy-MM-dd HH:mm:ss"), upto.ToString("yyyy-MM-dd HH:mm:ss"))))
            {
                if (r[0] != DBNull.Value)
                {
                    var item = l.Where(a => a.Id == (int)r[0]).FirstOrDefault();

                    if (item != null)
                    {
                        item.Purchases = (decimal)r[1];
                        item.LastPrice = (decimal)r[2];
                    }
                }
            }

            foreach (IDataRecord r in Database.Query(string.Format("SELECT ItemsId, SUM(Quantity) AS Total FROM SaleDetails A RIGHT JOIN Sales B ON B.Id=A.SalesId WHERE B.InvoiceDate>='{0}' AND B.InvoiceDate<='{1}' GROUP BY ItemsId", from.ToString("yyyy-MM-dd HH:mm:ss"), upto.ToString("yyyy-MM-dd HH:mm:ss"))))
            {
                if (r[0] != DBNull.Value)
                {
                    var item = l.Where(a => a.Id == (int)r[0]).FirstOrDefault();

                    if (item != null)
                    {
                        item.Sales = (decimal)r[1];
                    }
                }
            }

            foreach (IDataRecord r in Database.Query(string.Format("SELECT ItemsId, SUM(Quantity) AS Total FROM PurchaseReturnDetails A RIGHT JOIN PurchasesReturn B ON B.Id=A.PurchasesReturnId WHERE B.InvoiceDate>='{0}' AND B.InvoiceDate<='{1}' GROUP BY ItemsId", from.ToString("yyyy-MM-dd HH:mm:ss"), upto.ToString("yyyy-MM-dd HH:mm:ss"))))
            {
                if (r[0] != DBNull.Value)
                {
                    var item = l.Where(a => a.Id == (int)r[0]).FirstOrDefault();

                    if (item != null)
                    {
                        item.PurchaseReturns = (decimal)r[1];
                    }
                }
            }

            foreach (IDataRecord r in Database.Query(string.Format("SELECT ItemsId, SUM(Quantity) AS Total FROM SaleReturnDetails A RIGHT JOIN SalesReturn B ON B.Id=A.SalesReturnId WHERE B.InvoiceDate>='{0}' AND B.InvoiceDate<='{1}' GROUP BY ItemsId", from.ToString("yyyy-MM-dd HH:mm:ss"), upto.ToString("yyyy-MM-dd HH:mm:ss"))))
            {
                if (r[0] != DBNull.Value)
                {
                    var item = l.Where(a => a.Id == (int)r[0]).FirstOrDefault();

                    if (item != null)
                    {
                        item.SalesReturns = (decimal)r[1];
                    }
                }
            }

            // SNo numbers only the printed rows, and amt totals StockValue over those rows alone.
            int SNo = 0;
            decimal amt = 0;

            foreach (Stock k in l)
            {
                // An item is printed when any of its five quantities is non-zero. Example: opening
                // 0, purchases 5 and sales 5 is printed even though the purchases and sales cancel
                // out. Opening 0 with no movement is skipped.
                if (!(k.Opening == 0 && k.Purchases == 0 && k.Sales == 0 && k.PurchaseReturns == 0 && k.SalesReturns == 0))
                {
                    string srepeat = repeat;
                    SNo++;
                    // The link passes the item's Id and stretches the dates to whole days.
                    string LinkName = "<a href='#ProductHistoryReport?id=" + k.Id + "&from=" + from.ToString("yyyy-MM-dd 00:00:00") + "&upto=" + upto.ToString("yyyy-MM-dd 23:59:59") + "'>" + k.Name + "</a>";
                    // Each row starts from a fresh copy of the row template. Quantities are
                    // formatted through ZeroHyphen with "0", and StockValue with "0.00".
                    srepeat = srepeat.Replace("{{SNO}}", SNo.ToString());
                    srepeat = srepeat.Replace("{{HSNSAC}}", k.HSNCode);
                    srepeat = srepeat.Replace("{{NAME}}", LinkName);
                    srepeat = srepeat.Replace("{{UOM}}", k.UoM);
                    srepeat = srepeat.Replace("{{OS}}", ReportHelpers.ZeroHyphen(k.Opening, "0"));
                    srepeat = srepeat.Replace("{{P}}", ReportHelpers.ZeroHyphen(k.Purchases, "0"));
                    srepeat = srepeat.Replace("{{S}}", ReportHelpers.ZeroHyphen(k.Sales, "0"));
                    srepeat = srepeat.Replace("{{PR}}", ReportHelpers.ZeroHyphen(k.PurchaseReturns, "0"));
                    srepeat = srepeat.Replace("{{SR}}", ReportHelpers.ZeroHyphen(k.SalesReturns, "0"));
                    srepeat = srepeat.Replace("{{CS}}", ReportHelpers.ZeroHyphen(k.Closing, "0"));
                    srepeat = srepeat.Replace("{{SV}}", ReportHelpers.ZeroHyphen(k.StockValue, "0.00"));
                    amt += k.StockValue;

                    inner += srepeat;
                }
            }

            // The total is filled only after the loop, because it depends on every printed row.
            html = html.Replace("{{TAMT}}", ReportHelpers.ZeroHyphen(amt, "0.00"));

            // The rows replace <BASEREPEAT>. With no qualifying items, the token is replaced by an
            // empty string and the table has no body rows.
            return html.Replace("<BASEREPEAT>", inner);
        }

        /// <summary>
        /// Lists one product's invoices in four sections (purchases, purchase returns, sales, sales
        /// returns), each with its own row template, totals and slot. The window runs from the
        /// profile's fiscal date to upto, widened to whole days. When filterValue matches no item,
        /// a plain sentence is returned instead of HTML.
        /// </summary>
        private string ProductHistoryReport(DateTime from, DateTime upto, string filterValue)
        {
            // The phr template holds four repeat blocks. GetBase is applied to html one block at a
            // time, and the suffixes 1 to 3 match the slots <BASEREPEAT1> to <BASEREPEAT3> that
            // are filled at the end.
            string data = Resources.phr.ToString();
            string html = ReportHelpers.GetBase(data, "<repeat>", "</repeat>");
            html = ReportHelpers.GetBase(html, "<repeat1>", "</repeat1>", "1");
            html = ReportHelpers.GetBase(html, "<repeat2>", "</repeat2>", "2");
            html = ReportHelpers.GetBase(html, "<repeat3>", "</repeat3>", "3");

            // The row templates are cut from data, the template as loaded, so they do not depend
            // on what the GetBase calls left in html.
            string repeat = ReportHelpers.GetString(data, "<repeat>", "</repeat>");
            string repeat1 = ReportHelpers.GetString(data, "<repeat1>", "</repeat1>");
            string repeat2 = ReportHelpers.GetString(data, "<repeat2>", "</repeat2>");
            string repeat3 = ReportHelpers.GetString(data, "<repeat3>", "</repeat3>");
            // Uses the same profile and state lookup as the stock reports, so it needs the same
            // PROFILE and States rows.
            Profile profile = Database.Result<Profile>(Database.Query("SELECT TOP 1 * FROM PROFILE")).FirstOrDefault();
            States state = States.GetData(Database.Select(new States() { Id = profile.StateId }).FirstOrDefault());

            html = html.Replace("{{PATH}}", ReportHelpers.GetPath());

            html = html.Replace("{{COMPANY}}", profile.Name);
            html = html.Replace("{{ADDRESS}}", profile.Address);
            html = html.Replace("{{CITY}}", profile.City);
            html = html.Replace("{{PIN}}", profile.Pincode);
            html = html.Replace("{{STATE}}", state.Name);
            html = html.Replace("{{PHONE}}", profile.Phone);
            html = html.Replace("{{FAX}}", profile.Fax);
            html = html.Replace("{{MOBILE}}", profile.Mobile);
            html = html.Replace("{{EMAIL}}", profile.Email);
            html = html.Replace("{{WEBSITE}}", profile.Website);
            html = html.Replace("{{STATECODE}}", state.Code);
            html = html.Replace("{{GSTIN}}", profile.GSTin);

            // The caller's from is replaced by the fiscal date, as in the closing reports. The
            // from carried by a stock-report link therefore does not change where this history
            // starts.
            from = profile.Fiscal;

            // {{FROM}} shows the fiscal date that the queries actually use.
            html = html.Replace("{{FROM}}", from.ToString("dd-MM-yyyy"));
            html = html.Replace("{{UPTO}}", upto.ToString("dd-MM-yyyy"));

            // Keeps one row buffer per section. Each buffer goes into its slot only at the end.
            string inner = "";
            string inner1 = "";
            string inner2 = "";
            string inner3 = "";

            // The product is found by ProductWithBatchNo, as the report dialog lists it, or by the
            // Id that the stock report links pass in.
            Items li = Items.GetList().Where(a => a.ProductWithBatchNo == filterValue || a.Id.ToString() == filterValue).FirstOrDefault();

            // With no matching item, the template is dropped and this sentence is returned in
            // place of the report.
            if (li == null)
            {
                return "No history to display.";
            }
            // {{PRODUCT}} shows ProductWithBatchNo, even when the match was made by Id.
            html = html.Replace("{{PRODUCT}}", li.ProductWithBatchNo);

            List<ProductHistory> l = new List<ProductHistory>();
            // Gives one row per purchase invoice that has this item, grouping its lines by invoice
            // Id, number, date and party. Quantities and discounts are summed, while the rate,
            // combined GST rate and cess are averaged. Example: two lines, qty 2 at rate 10 and
            // qty 3 at rate 12, each with CGST 9, SGST 9 and IGST 0, give Quantity 5, Rate 11 and
            // Tax 18.
            IEnumerable<IDataRecord> r = Database.Query(string.Format("SELECT B.InvoiceNo, B.InvoiceDate, C.LedgerId, C.Name, SUM(Quantity), AVG(Rate), SUM(A.Discount), AVG(A.CGST+A.SGST+A.IGST) as Tax, AVG(A.Cess) as CTax, B.Id FROM PurchaseDetails A LEFT JOIN Purchases B ON B.Id = A.PurchaseId LEFT JOIN Accounts C ON C.Id = B.BillId WHERE ItemsId={2} AND (B.InvoiceDate>='{0}' AND B.InvoiceDate<='{1}') GROUP BY B.Id, B.InvoiceNo, B.InvoiceDate, C.LedgerId, C.Name", from.ToString("yyyy-MM-dd 00:00:00"), upto.ToString("yyyy-MM-dd 23:59:59"), li.Id));
            int SNo = 0;

            // With no rows, the section stays empty. The totals below are then sums over an empty
            // list, which LINQ returns as 0.
            if (r.Any())
            {
                foreach (IDataRecord k in r)
                {
                    // Columns are read by position, so they must stay in the SELECT order above
                    // (invoice number, date, ledger id, party name, quantity, rate, discount, tax,
                    // cess, invoice Id). Each unbox needs that exact type, and the unit comes from
                    // the item, not from the invoice.
                    l.Add(new ProductHistory()
                    {
                        InvoiceNo = (int)k[0],
                        InvoiceDate = (DateTime)k[1],
                        PartyLedgerId = (int)k[2],
                        PartyName = k[3].ToString(),
                        Quantity = (decimal)k[4],
                        UoM = li.Unit,
                        Rate = (decimal)k[5],
                        Discount = (decimal)k[6],
                        TaxRate = (decimal)k[7],
                        CessRate = (decimal)k[8],
                        Id = (int)k[9]
                    });
                }

                foreach (ProductHistory k in l)
                {
                    string srepeat = repeat;
                    SNo++;
                    // The invoice number links to the purchase by its record Id (B.Id), not by
                    // InvoiceNo. The party name links to its ledger report over the same whole-day
                    // window.
                    string NameInvoiceNo = string.Format("<a href='#GotoPurchases?id={0}'>{1}</a>", k.Id, k.InvoiceNo);
                    string NamePartyName = string.Format("<a href='#LedgerReport?id={0}&from={1}&upto={2}'>{3}</a>", k.PartyLedgerId, from.ToString("yyyy-MM-dd 00:00:00"), upto.ToString("yyyy-MM-dd 23:59:59"), k.PartyName);
                    // SNo counts up from the 0 set above. It is reset before each later section,
                    // so each section numbers its own rows from 1.
                    srepeat = srepeat.Replace("{{SNO}}", SNo.ToString());
                    srepeat = srepeat.Replace("{{INO}}", NameInvoiceNo);
                    srepeat = srepeat.Replace("{{IDATE}}", k.InvoiceDate.ToString("dd-MM-yyyy"));
                    srepeat = srepeat.Replace("{{NAME}}", NamePartyName);
                    srepeat = srepeat.Replace("{{QTY}}", ReportHelpers.ZeroHyphen(k.Quantity, "0.00"));
                    srepeat = srepeat.Replace("{{UOM}}", k.UoM);
                    srepeat = srepeat.Replace("{{RATE}}", ReportHelpers.ZeroHyphen(k.Rate, "0.00"));
                    srepeat = srepeat.Replace("{{DISC}}", ReportHelpers.ZeroHyphen(k.Discount, "0.00"));
                    srepeat = srepeat.Replace("{{TV}}", ReportHelpers.ZeroHyphen(k.TaxableValue, "0.00"));
                    srepeat = srepeat.Replace("{{TR}}", ReportHelpers.ZeroHyphen(k.TaxRate, "0.00"));
                    srepeat = srepeat.Replace("{{TA}}", ReportHelpers.ZeroHyphen(k.TaxAmount, "0.00"));
                    srepeat = srepeat.Replace("{{NA}}", ReportHelpers.ZeroHyphen(k.NetAmount, "0.00"));

                    inner += srepeat;
                }
            }

            // Purchase totals are read from l before l is replaced, which is why each section's
            // totals come right after its rows. TaxableValue, TaxAmount and NetAmount are
            // ProductHistory properties, summed the same way the rows show them.
            html = html.Replace("{{PTQTY}}", ReportHelpers.ZeroHyphen(l.Sum(a => a.Quantity), "0.00"));
            html = html.Replace("{{PTDISC}}", ReportHelpers.ZeroHyphen(l.Sum(a => a.Discount), "0.00"));
            html = html.Replace("{{PTTV}}", ReportHelpers.ZeroHyphen(l.Sum(a => a.TaxableValue), "0.00"));
            html = html.Replace("{{PTTA}}", ReportHelpers.ZeroHyphen(l.Sum(a => a.TaxAmount), "0.00"));
            html = html.Replace("{{PTNA}}", ReportHelpers.ZeroHyphen(l.Sum(a => a.NetAmount), "0.00"));

            // Reads purchase returns, with the same columns, grouping and window as the purchase
            // query.
            r = Database.Query(string.Format("SELECT B.InvoiceNo, B.InvoiceDate, C.LedgerId, C.Name, SUM(Quantity), AVG(Rate), SUM(A.Discount), AVG(A.CGST+A.SGST+A.IGST) as Tax, AVG(A.Cess) as CTax, B.Id FROM PurchaseReturnDetails A LEFT JOIN PurchasesReturn B ON B.Id = A.PurchasesReturnId LEFT JOIN Accounts C ON C.Id = B.BillId WHERE ItemsId={2} AND (B.InvoiceDate>='{0}' AND B.InvoiceDate<='{1}') GROUP BY B.Id, B.InvoiceNo, B.InvoiceDate, C.LedgerId, C.Name", from.ToString("yyyy-MM-dd 00:00:00"), upto.ToString("yyyy-MM-dd 23:59:59"), li.Id));
            // A fresh list is needed here, because reusing the purchase list would add its rows
            // into the purchase-return totals.
            l = new List<ProductHistory>();

            if (r.Any())
            {
                foreach (IDataRecord k in r)
                {
                    l.Add(new ProductHistory()
                    {
                        InvoiceNo = (int)k[0],
                        InvoiceDate = (DateTime)k[1],
                        PartyLedgerId = (int)k[2],
                        PartyName = k[3].ToString(),
                        Quantity = (decimal)k[4],
                        UoM = li.Unit,
                        Rate = (decimal)k[5],
                        Discount = (decimal)k[6],
                        TaxRate = (decimal)k[7],
                        CessRate = (decimal)k[8],
                        Id = (int)k[9]
                    });
                }

                SNo = 0;
                foreach (ProductHistory k in l)
                {
                    string srepeat = repeat1;
                    SNo++;
                    // Purchase-return rows link to #GotoPurchasesReturn and build up inner1 from
                    // repeat1.
                    string NameInvoiceNo = string.Format("<a href='#GotoPurchasesReturn?id={0}'>{1}</a>", k.Id, k.InvoiceNo);
                    string NamePartyName = string.Format("<a href='#LedgerReport?id={0}&from={1}&upto={2}'>{3}</a>", k.PartyLedgerId, from.ToString("yyyy-MM-dd 00:00:00"), upto.ToString("yyyy-MM-dd 23:59:59"), k.PartyName);
                    srepeat = srepeat.Replace("{{SNO}}", SNo.ToString());
                    srepeat = srepeat.Replace("{{INO}}", NameInvoiceNo);
                    srepeat = srepeat.Replace("{{IDATE}}", k.InvoiceDate.ToString("dd-MM-yyyy"));
                    srepeat = srepeat.Replace("{{NAME}}", NamePartyName);
                    srepeat = srepeat.Replace("{{QTY}}", ReportHelpers.ZeroHyphen(k.Quantity, "0.00"));
                    srepeat = srepeat.Replace("{{UOM}}", k.UoM);
                    srepeat = srepeat.Replace("{{RATE}}", ReportHelpers.ZeroHyphen(k.Rate, "0.00"));
                    srepeat = srepeat.Replace("{{DISC}}", ReportHelpers.ZeroHyphen(k.Discount, "0.00"));
                    srepeat = srepeat.Replace("{{TV}}", ReportHelpers.ZeroHyphen(k.TaxableValue, "0.00"));
                    srepeat = srepeat.Replace("{{TR}}", ReportHelpers.ZeroHyphen(k.TaxRate, "0.00"));
                    srepeat = srepeat.Replace("{{TA}}", ReportHelpers.ZeroHyphen(k.TaxAmount, "0.00"));
                    srepeat = srepeat.Replace("{{NA}}", ReportHelpers.ZeroHyphen(k.NetAmount, "0.00"));

                    inner1 += srepeat;
                }
            }

            // The PRT placeholders take the purchase-return totals.
            html = html.Replace("{{PRTQTY}}", ReportHelpers.ZeroHyphen(l.Sum(a => a.Quantity), "0.00"));
            html = html.Replace("{{PRTDISC}}", ReportHelpers.ZeroHyphen(l.Sum(a => a.Discount), "0.00"));
            html = html.Replace("{{PRTTV}}", ReportHelpers.ZeroHyphen(l.Sum(a => a.TaxableValue), "0.00"));
            html = html.Replace("{{PRTTA}}", ReportHelpers.ZeroHyphen(l.Sum(a => a.TaxAmount), "0.00"));
            html = html.Replace("{{PRTNA}}", ReportHelpers.ZeroHyphen(l.Sum(a => a.NetAmount), "0.00"));

            // Reads the sales section, with the same columns and grouped per sale invoice.
            r = Database.Query(string.Format("SELECT B.InvoiceNo, B.InvoiceDate, C.LedgerId, C.Name, SUM(Quantity), AVG(Rate), SUM(A.Discount), AVG(A.CGST+A.SGST+A.IGST) as Tax, AVG(A.Cess) as CTax, B.Id FROM SaleDetails A LEFT JOIN Sales B ON B.Id = A.SalesId LEFT JOIN Accounts C ON C.Id = B.BillId WHERE ItemsId={2} AND (B.InvoiceDate>='{0}' AND B.InvoiceDate<='{1}') GROUP BY B.Id, B.InvoiceNo, B.InvoiceDate, C.LedgerId, C.Name", from.ToString("yyyy-MM-dd 00:00:00"), upto.ToString("yyyy-MM-dd 23:59:59"), li.Id));
            // The list is reset again, so the sale totals cover sale rows only.
            l = new List<ProductHistory>();

            if (r.Any())
            {
                foreach (IDataRecord k in r)
                {
                    l.Add(new ProductHistory()
                    {
                        InvoiceNo = (int)k[0],
                        InvoiceDate = (DateTime)k[1],
                        PartyLedgerId = (int)k[2],
                        PartyName = k[3].ToString(),
                        Quantity = (decimal)k[4],
                        UoM = li.Unit,
                        Rate = (decimal)k[5],
                        Discount = (decimal)k[6],
                        TaxRate = (decimal)k[7],
                        CessRate = (decimal)k[8],
                        Id = (int)k[9]
                    });
                }

                SNo = 0;
                foreach (ProductHistory k in l)
                {
                    string srepeat = repeat2;
                    SNo++;
                    // Sale rows link to #GotoSales and use repeat2 and inner2.
                    string NameInvoiceNo = string.Format("<a href='#GotoSales?id={0}'>{1}</a>", k.Id, k.InvoiceNo);
                    string NamePartyName = string.Format("<a href='#LedgerReport?id={0}&from={1}&upto={2}'>{3}</a>", k.PartyLedgerId, from.ToString("yyyy-MM-dd 00:00:00"), upto.ToString("yyyy-MM-dd 23:59:59"), k.PartyName);
                    srepeat = srepeat.Replace("{{SNO}}", SNo.ToString());
                    srepeat = srepeat.Replace("{{INO}}", NameInvoiceNo);
                    srepeat = srepeat.Replace("{{IDATE}}", k.InvoiceDate.ToString("dd-MM-yyyy"));
                    srepeat = srepeat.Replace("{{NAME}}", NamePartyName);
                    srepeat = srepeat.Replace("{{QTY}}", ReportHelpers.ZeroHyphen(k.Quantity, "0.00"));
                    srepeat = srepeat.Replace("{{UOM}}", k.UoM);
                    srepeat = srepeat.Replace("{{RATE}}", ReportHelpers.ZeroHyphen(k.Rate, "0.00"));
                    srepeat = srepeat.Replace("{{DISC}}", ReportHelpers.ZeroHyphen(k.Discount, "0.00"));
                    srepeat = srepeat.Replace("{{TV}}", ReportHelpers.ZeroHyphen(k.TaxableValue, "0.00"));
                    srepeat = srepeat.Replace("{{TR}}", ReportHelpers.ZeroHyphen(k.TaxRate, "0.00"));
                    srepeat = srepeat.Replace("{{TA}}", ReportHelpers.ZeroHyphen(k.TaxAmount, "0.00"));
                    srepeat = srepeat.Replace("{{NA}}", ReportHelpers.ZeroHyphen(k.NetAmount, "0.00"));

                    inner2 += srepeat;
                }
            }

            // The ST placeholders take the sale totals.
            html = html.Replace("{{STQTY}}", ReportHelpers.ZeroHyphen(l.Sum(a => a.Quantity), "0.00"));
            html = html.Replace("{{STDISC}}", ReportHelpers.ZeroHyphen(l.Sum(a => a.Discount), "0.00"));
            html = html.Replace("{{STTV}}", ReportHelpers.ZeroHyphen(l.Sum(a => a.TaxableValue), "0.00"));
            html = html.Replace("{{STTA}}", ReportHelpers.ZeroHyphen(l.Sum(a => a.TaxAmount), "0.00"));
            html = html.Replace("{{STNA}}", ReportHelpers.ZeroHyphen(l.Sum(a => a.NetAmount), "0.00"));

            // Reads sales returns, the fourth section, with the same columns and grouping.
            r = Database.Query(string.Format("SELECT B.InvoiceNo, B.InvoiceDate, C.LedgerId, C.Name, SUM(Quantity), AVG(Rate), SUM(A.Discount), AVG(A.CGST+A.SGST+A.IGST) as Tax, AVG(A.Cess) as CTax, B.Id FROM SaleReturnDetails A LEFT JOIN SalesReturn B ON B.Id = A.SalesReturnId LEFT JOIN Accounts C ON C.Id = B.BillId WHERE ItemsId={2} AND (B.InvoiceDate>='{0}' AND B.InvoiceDate<='{1}') GROUP BY B.Id, B.InvoiceNo, B.InvoiceDate, C.LedgerId, C.Name", from.ToString("yyyy-MM-dd 00:00:00"), upto.ToString("yyyy-MM-dd 23:59:59"), li.Id));
            l = new List<ProductHistory>();

            if (r.Any())
            {
                foreach (IDataRecord k in r)
                {
                    l.Add(new ProductHistory()
                    {
                        InvoiceNo = (int)k[0],
                        InvoiceDate = (DateTime)k[1],
                        PartyLedgerId = (int)k[2],
                        PartyName = k[3].ToString(),
                        Quantity = (decimal)k[4],
                        UoM = li.Unit,
                        Rate = (decimal)k[5],
                        Discount = (decimal)k[6],
                        TaxRate = (decimal)k[7],
                        CessRate = (decimal)k[8],
                        Id = (int)k[9]
                    });
                }

                SNo = 0;
                foreach (ProductHistory k in l)
                {
                    string srepeat = repeat3;
                    SNo++;
                    // Sales-return rows link to #GotoSalesReturn and use repeat3 and inner3.
                    string NameInvoiceNo = string.Format("<a href='#GotoSalesReturn?id={0}'>{1}</a>", k.Id, k.InvoiceNo);
                    string NamePartyName = string.Format("<a href='#LedgerReport?id={0}&from={1}&upto={2}'>{3}</a>", k.PartyLedgerId, from.ToString("yyyy-MM-dd 00:00:00"), upto.ToString("yyyy-MM-dd 23:59:59"), k.PartyName);
                    srepeat = srepeat.Replace("{{SNO}}", SNo.ToString());
                    srepeat = srepeat.Replace("{{INO}}", NameInvoiceNo);
                    srepeat = srepeat.Replace("{{IDATE}}", k.InvoiceDate.ToString("dd-MM-yyyy"));
                    srepeat = srepeat.Replace("{{NAME}}", NamePartyName);
                    srepeat = srepeat.Replace("{{QTY}}", ReportHelpers.ZeroHyphen(k.Quantity, "0.00"));
                    srepeat = srepeat.Replace("{{UOM}}", k.UoM);
                    srepeat = srepeat.Replace("{{RATE}}", ReportHelpers.ZeroHyphen(k.Rate, "0.00"));
                    srepeat = srepeat.Replace("{{DISC}}", ReportHelpers.ZeroHyphen(k.Discount, "0.00"));
                    srepeat = srepeat.Replace("{{TV}}", ReportHelpers.ZeroHyphen(k.TaxableValue, "0.00"));
                    srepeat = srepeat.Replace("{{TR}}", ReportHelpers.ZeroHyphen(k.TaxRate, "0.00"));
                    srepeat = srepeat.Replace("{{TA}}", ReportHelpers.ZeroHyphen(k.TaxAmount, "0.00"));
                    srepeat = srepeat.Replace("{{NA}}", ReportHelpers.ZeroHyphen(k.NetAmount, "0.00"));

                    inner3 += srepeat;
                }
            }

            // The SRT placeholders take the sales-return totals.
            html = html.Replace("{{SRTQTY}}", ReportHelpers.ZeroHyphen(l.Sum(a => a.Quantity), "0.00"));
            html = html.Replace("{{SRTDISC}}", ReportHelpers.ZeroHyphen(l.Sum(a => a.Discount), "0.00"));
            html = html.Replace("{{SRTTV}}", ReportHelpers.ZeroHyphen(l.Sum(a => a.TaxableValue), "0.00"));
            html = html.Replace("{{SRTTA}}", ReportHelpers.ZeroHyphen(l.Sum(a => a.TaxAmount), "0.00"));
            html = html.Replace("{{SRTNA}}", ReportHelpers.ZeroHyphen(l.Sum(a => a.NetAmount), "0.00"));

            // Each buffer goes into its slot only now, after every header and total placeholder is
            // filled. A section with no rows leaves its slot empty.
            html = html.Replace("<BASEREPEAT>", inner);
            html = html.Replace("<BASEREPEAT1>", inner1);
            html = html.Replace("<BASEREPEAT2>", inner2);
            html = html.Replace("<BASEREPEAT3>", inner3);

            return html;
        }

        /// <summary>
        /// Lists every active item, sorted by quantity sold in the window with the highest first.
        /// Unlike the other stock builders, it keeps the caller's from. The opening quantity is the
        /// item's stored opening moved forward by all purchases, sales and returns dated before
        /// from, and the window figures cover from to upto. No item is left out, even when all its
        /// figures are zero.
        /// </summary>
        private string BestToBadStockReport(DateTime from, DateTime upto)
        {
            string data = Resources.closingstock.ToString();
            string html = ReportHelpers.GetBase(data, "<repeat>", "</repeat>");
            string repeat = ReportHelpers.GetString(data, "<repeat>", "</repeat>");
            Profile profile = Database.Result<Profile>(Database.Query("SELECT TOP 1 * FROM PROFILE")).FirstOrDefault();
            States state = States.GetData(Database.Select(new States() { Id = profile.StateId }).FirstOrDefault());

            html = html.Replace("{{TYPE}}", "Best-to-Bad ");


            html = html.Replace("{{PATH}}", ReportHelpers.GetPath());

            html = html.Replace("{{COMPANY}}", profile.Name);
            html = html.Replace("{{ADDRESS}}", profile.Address);
            html = html.Replace("{{CITY}}", profile.City);
            html = html.Replace("{{PIN}}", profile.Pincode);
            html = html.Replace("{{STATE}}", state.Name);
            html = html.Replace("{{PHONE}}", profile.Phone);
            html = html.Replace("{{FAX}}", profile.Fax);
            html = html.Replace("{{MOBILE}}", profile.Mobile);
            html = html.Replace("{{EMAIL}}", profile.Email);
            html = html.Replace("{{WEBSITE}}", profile.Website);
            html = html.Replace("{{STATECODE}}", state.Code);
            html = html.Replace("{{GSTIN}}", profile.GSTin);
            // The start date is printed here because this report does use the caller's from.
            html = html.Replace("{{STARTDATE}}", "from " + from.ToString("dd-MM-yyyy"));
            html = html.Replace("{{FILTERVALUE}}", "");
            html = html.Replace("{{UPTO}}", upto.ToString("dd-MM-yyyy"));

            string inner = "";

            List<Stock> l = new List<Stock>();

            foreach (Items i in Database.GetList<Items>().Where(a => a.Status == 1).OrderBy(a => a.Name).ToList())
            {
                // LastPrice is not taken from the item here. It gets a value only for items
                // purchased in the window.
                l.Add(new Stock() { Id = i.Id, HSNCode = i.HSNSAC, Name = i.Name, Opening = i.OpeningStockQuantity, UoM = i.Unit });
            }

            // Purchases dated strictly before from are added to the opening, so a purchase at
            // exactly the from time counts in the window instead. Example: opening 10, with
            // earlier purchases 20, earlier sales 12, earlier purchase returns 3 and earlier sales
            // returns 1, leaves Opening at 10 + 20 - 12 - 3 + 1 = 16.
            foreach (IDataRecord r in Database.Query(string.Format("SELECT ItemsId, SUM(Quantity) AS Total FROM PurchaseDetails A RIGHT JOIN Purchases B ON B.Id=A.PurchaseId WHERE B.InvoiceDate<'{0}' GROUP BY ItemsId", from.ToString("yyyy-MM-dd HH:mm:ss"))))
            {
                // The try block lets a row whose id cannot be unboxed, such as the NULL group from
                // the RIGHT JOIN, be passed over without ending the loop.
                try
                {
                    var item = l.Where(a => a.Id == (int)r[0]).FirstOrDefault();

                    if (item != null)
                    {
                        // Uses += because this adds to the stored opening, while the window
                        // queries below assign their totals.
                        item.Opening += (decimal)r[1];
                    }
                }
                catch (Exception) { }
            }

            foreach (IDataRecord r in Database.Query(string.Format("SELECT ItemsId, SUM(Quantity) AS Total, AVG(Rate) AS Price FROM PurchaseDetails A RIGHT JOIN Purchases B ON B.Id=A.PurchaseId WHERE B.InvoiceDate>='{0}' AND B.InvoiceDate<='{1}' GROUP BY ItemsId", from.ToString("yyyy-MM-dd HH:mm:ss"), upto.ToString("yyyy-MM-dd HH:mm:ss"))))
            {
                // Window purchases. The NULL group from the RIGHT JOIN, a header without lines, is
                // skipped.
                if (r[0] == DBNull.Value) continue;
                var item = l.Where(a => a.Id == (int)r[0]).FirstOrDefault();

                if (item != null)
                {
                    item.Purchases = (decimal)r[1];
                    item.LastPrice = (decimal)r[2];
                }
            }

            // Sales are taken off the opening when dated before from; the window query below
            // counts those at the from time.
            foreach (IDataRecord r in Database.Query(string.Format("SELECT ItemsId, SUM(Quantity) AS Total FROM SaleDetails A RIGHT JOIN Sales B ON B.Id=A.SalesId WHERE B.InvoiceDate<'{0}' GROUP BY ItemsId", from.ToString("yyyy-MM-dd HH:mm:ss"))))
            {
                var item = l.Where(a => a.Id == (int)r[0]).FirstOrDefault();

                if (item != null)
                {
                    item.Opening -= (decimal)r[1];
                }
            }

            // Reads sales in the window, from inclusive to upto inclusive. These totals drive the
            // sort order below.
            foreach (IDataRecord r in Database.Query(string.Format("SELECT ItemsId, SUM(Quantity) AS Total FROM SaleDetails A RIGHT JOIN Sales B ON B.Id=A.SalesId WHERE B.InvoiceDate>='{0}' AND B.InvoiceDate<='{1}' GROUP BY ItemsId", from.ToString("yyyy-MM-dd HH:mm:ss"), upto.ToString("yyyy-MM-dd HH:mm:ss"))))
            {
                var item = l.Where(a => a.Id == (int)r[0]).FirstOrDefault();

                if (item != null)
                {
                    item.Sales = (decimal)r[1];
                }
            }

            // Purchase returns before from reduce the opening, using the same < boundary.
            foreach (IDataRecord r in Database.Query(string.Format("SELECT ItemsId, SUM(Quantity) AS Total FROM PurchaseReturnDetails A RIGHT JOIN PurchasesReturn B ON B.Id=A.PurchasesReturnId WHERE B.InvoiceDate<'{0}' GROUP BY ItemsId", from.ToString("yyyy-MM-dd HH:mm:ss"))))
            {
                var item = l.Where(a => a.Id == (int)r[0]).FirstOrDefault();

                if (item != null)
                {
                    item.Opening -= (decimal)r[1];
                }
            }

            foreach (IDataRecord r in Database.Query(string.Format("SELECT ItemsId, SUM(Quantity) AS Total FROM PurchaseReturnDetails A RIGHT JOIN PurchasesReturn B ON B.Id=A.PurchasesReturnId WHERE B.InvoiceDate>='{0}' AND B.InvoiceDate<='{1}' GROUP BY ItemsId", from.ToString("yyyy-MM-dd HH:mm:ss"), upto.ToString("yyyy-MM-dd HH:mm:ss"))))
            {
                var item = l.Where(a => a.Id == (int)r[0]).FirstOrDefault();

                if (item != null)
                {
                    item.PurchaseReturns = (decimal)r[1];
                }
            }

            // Sales returns before from add back to the opening, using the same < boundary.
            foreach (IDataRecord r in Database.Query(string.Format("SELECT ItemsId, SUM(Quantity) AS Total FROM SaleReturnDetails A RIGHT JOIN SalesReturn B ON B.Id=A.SalesReturnId WHERE B.InvoiceDate<'{0}' GROUP BY ItemsId", from.ToString("yyyy-MM-dd HH:mm:ss"))))
            {
                var item = l.Where(a => a.Id == (int)r[0]).FirstOrDefault();

                if (item != null)
                {
                    item.Opening += (decimal)r[1];
                }
            }

            foreach (IDataRecord r in Database.Query(string.Format("SELECT ItemsId, SUM(Quantity) AS Total FROM SaleReturnDetails A RIGHT JOIN SalesReturn B ON B.Id=A.SalesReturnId WHERE B.InvoiceDate>='{0}' AND B.InvoiceDate<='{1}' GROUP BY ItemsId", from.ToString("yyyy-MM-dd HH:mm:ss"), upto.ToString("yyyy-MM-dd HH:mm:ss"))))
            {
                var item = l.Where(a => a.Id == (int)r[0]).FirstOrDefault();

                if (item != null)
                {
                    item.SalesReturns = (decimal)r[1];
                }
            }

            int SNo = 0;
            decimal amt = 0;

            // OrderByDescending is a stable sort, and ThenBy puts fewer sales returns first among
            // equal sales. Example: A sold 50 with 2 returned and B sold 50 with none, so B comes
            // before A. Items with equal sales and returns keep their name order.
            foreach (Stock k in l.OrderByDescending(a => a.Sales).ThenBy(a => a.SalesReturns))
            {
                // The link carries the caller's from and upto as whole days. The history report
                // then replaces that from with the fiscal date.
                string LinkName = "<a href='#ProductHistoryReport?id=" + k.Id + "&from=" + from.ToString("yyyy-MM-dd 00:00:00") + "&upto=" + upto.ToString("yyyy-MM-dd 23:59:59") + "'>" + k.Name + "</a>";

                string srepeat = repeat;
                SNo++;
                srepeat = srepeat.Replace("{{SNO}}", SNo.ToString());
                srepeat = srepeat.Replace("{{HSNSAC}}", k.HSNCode);
                srepeat = srepeat.Replace("{{NAME}}", LinkName);
                srepeat = srepeat.Replace("{{UOM}}", k.UoM);
                srepeat = srepeat.Replace("{{OS}}", ReportHelpers.ZeroHyphen(k.Opening, "0"));
                srepeat = srepeat.Replace("{{P}}", ReportHelpers.ZeroHyphen(k.Purchases, "0"));
                srepeat = srepeat.Replace("{{S}}", ReportHelpers.ZeroHyphen(k.Sales, "0"));
                srepeat = srepeat.Replace("{{PR}}", ReportHelpers.ZeroHyphen(k.PurchaseReturns, "0"));
                srepeat = srepeat.Replace("{{SR}}", ReportHelpers.ZeroHyphen(k.SalesReturns, "0"));
                srepeat = srepeat.Replace("{{CS}}", ReportHelpers.ZeroHyphen(k.Closing, "0"));
                srepeat = srepeat.Replace("{{SV}}", ReportHelpers.ZeroHyphen(k.StockValue, "0.00"));

                // amt sums StockValue over every item, since every item is printed.
                amt += k.StockValue;

                inner += srepeat;
            }

            html = html.Replace("{{TAMT}}", ReportHelpers.ZeroHyphen(amt, "0.00"));

            return html.Replace("<BASEREPEAT>", inner);
        }

        /// <summary>
        /// Lists active items whose Closing is exactly zero, over the window from the profile's
        /// fiscal date to upto. Its queries and row filling follow StockReport, but with no item
        /// filter and no skipping of items without movement.
        /// </summary>
        private string EmptyStockReport(DateTime from, DateTime upto)
        {
            string data = Resources.closingstock.ToString();
            string html = ReportHelpers.GetBase(data, "<repeat>", "</repeat>");
            string repeat = ReportHelpers.GetString(data, "<repeat>", "</repeat>");
            Profile profile = Database.Result<Profile>(Database.Query("SELECT TOP 1 * FROM PROFILE")).FirstOrDefault();
            States state = States.GetData(Database.Select(new States() { Id = profile.StateId }).FirstOrDefault());

            html = html.Replace("{{TYPE}}", "Empty ");

            html = html.Replace("{{PATH}}", ReportHelpers.GetPath());

            html = html.Replace("{{COMPANY}}", profile.Name);
            html = html.Replace("{{ADDRESS}}", profile.Address);
            html = html.Replace("{{CITY}}", profile.City);
            html = html.Replace("{{PIN}}", profile.Pincode);
            html = html.Replace("{{STATE}}", state.Name);
            html = html.Replace("{{PHONE}}", profile.Phone);
            html = html.Replace("{{FAX}}", profile.Fax);
            html = html.Replace("{{MOBILE}}", profile.Mobile);
            html = html.Replace("{{EMAIL}}", profile.Email);
            html = html.Replace("{{WEBSITE}}", profile.Website);
            html = html.Replace("{{STATECODE}}", state.Code);
            html = html.Replace("{{GSTIN}}", profile.GSTin);

            // As in StockReport, the window starts at the fiscal date, and the from argument is
            // not read after this.
            from = profile.Fiscal;

            html = html.Replace("{{STARTDATE}}", "");
            html = html.Replace("{{FILTERVALUE}}", "");
            html = html.Replace("{{UPTO}}", upto.ToString("dd-MM-yyyy"));

            string inner = "";

            List<Stock> l = new List<Stock>();

            foreach (Items i in Database.GetList<Items>().Where(a => a.Status == 1).OrderBy(a => a.Name).ToList())
            {
                l.Add(new Stock() { Id = i.Id, HSNCode = i.HSNSAC, Name = i.Name, Opening = i.OpeningStockQuantity, UoM = i.Unit });
            }

            // Runs the same window query as StockReport. Here no DBNull test is made, and the try
            // block passes over the row it cannot read instead.
            foreach (IDataRecord r in Database.Query(string.Format("SELECT ItemsId, SUM(Quantity) AS Total, AVG(Rate) AS Price FROM PurchaseDetails A RIGHT JOIN Purchases B ON B.Id=A.PurchaseId WHERE B.InvoiceDate>='{0}' AND B.InvoiceDate<='{1}' GROUP BY ItemsId", from.ToString("yyyy-MM-dd HH:mm:ss"), upto.ToString("yyyy-MM-dd HH:mm:ss"))))
            {
                try
                {
                    var item = l.Where(a => a.Id == (int)r[0]).FirstOrDefault();

                    if (item != null)
                    {
                        item.Purchases = (decimal)r[1];
                        item.LastPrice = (decimal)r[2];
                    }
                }
                catch (Exception) { }
            }

            // The sale and return loops have no try block, and each row's ItemsId is unboxed
            // directly to int.
            foreach (IDataRecord r in Database.Query(string.Format("SELECT ItemsId, SUM(Quantity) AS Total FROM SaleDetails A RIGHT JOIN Sales B ON B.Id=A.SalesId WHERE B.InvoiceDate>='{0}' AND B.InvoiceDate<='{1}' GROUP BY ItemsId", from.ToString("yyyy-MM-dd HH:mm:ss"), upto.ToString("yyyy-MM-dd HH:mm:ss"))))
            {
                var item = l.Where(a => a.Id == (int)r[0]).FirstOrDefault();

                if (item != null)
                {
                    item.Sales = (decimal)r[1];
                }
            }

            foreach (IDataRecord r in Database.Query(string.Format("SELECT ItemsId, SUM(Quantity) AS Total FROM PurchaseReturnDetails A RIGHT JOIN PurchasesReturn B ON B.Id=A.PurchasesReturnId WHERE B.InvoiceDate>='{0}' AND B.InvoiceDate<='{1}' GROUP BY ItemsId", from.ToString("yyyy-MM-dd HH:mm:ss"), upto.ToString("yyyy-MM-dd HH:mm:ss"))))
            {
                var item = l.Where(a => a.Id == (int)r[0]).FirstOrDefault();

                if (item != null)
                {
                    item.PurchaseReturns = (decimal)r[1];
                }
            }

            foreach (IDataRecord r in Database.Query(string.Format("SELECT ItemsId, SUM(Quantity) AS Total FROM SaleReturnDetails A RIGHT JOIN SalesReturn B ON B.Id=A.SalesReturnId WHERE B.InvoiceDate>='{0}' AND B.InvoiceDate<='{1}' GROUP BY ItemsId", from.ToString("yyyy-MM-dd HH:mm:ss"), upto.ToString("yyyy-MM-dd HH:mm:ss"))))
            {
                var item = l.Where(a => a.Id == (int)r[0]).FirstOrDefault();

                if (item != null)
                {
                    item.SalesReturns = (decimal)r[1];
                }
            }

            int SNo = 0;
            decimal amt = 0;

            foreach (Stock k in l)
            {
                // Only items with Closing exactly 0 are printed. Every active item has an entry,
                // so this test also covers items that no query touched.
                if (k.Closing == 0)
                {
                    string LinkName = "<a href='#ProductHistoryReport?id=" + k.Id + "&from=" + from.ToString("yyyy-MM-dd 00:00:00") + "&upto=" + upto.ToString("yyyy-MM-dd 23:59:59") + "'>" + k.Name + "</a>";
                    string srepeat = repeat;
                    SNo++;
                    srepeat = srepeat.Replace("{{SNO}}", SNo.ToString());
                    srepeat = srepeat.Replace("{{HSNSAC}}", k.HSNCode);
                    srepeat = srepeat.Replace("{{NAME}}", LinkName);
                    srepeat = srepeat.Replace("{{UOM}}", k.UoM);
                    srepeat = srepeat.Replace("{{OS}}", ReportHelpers.ZeroHyphen(k.Opening, "0"));
                    srepeat = srepeat.Replace("{{P}}", ReportHelpers.ZeroHyphen(k.Purchases, "0"));
                    srepeat = srepeat.Replace("{{S}}", ReportHelpers.ZeroHyphen(k.Sales, "0"));
                    srepeat = srepeat.Replace("{{PR}}", ReportHelpers.ZeroHyphen(k.PurchaseReturns, "0"));
                    srepeat = srepeat.Replace("{{SR}}", ReportHelpers.ZeroHyphen(k.SalesReturns, "0"));
                    srepeat = srepeat.Replace("{{CS}}", ReportHelpers.ZeroHyphen(k.Closing, "0"));
                    srepeat = srepeat.Replace("{{SV}}", ReportHelpers.ZeroHyphen(k.StockValue, "0.00"));
                    // amt sums StockValue over the printed rows only.
                    amt += k.StockValue;

                    inner += srepeat;
                }
            }

            html = html.Replace("{{TAMT}}", ReportHelpers.ZeroHyphen(amt, "0.00"));

            return html.Replace("<BASEREPEAT>", inner);
        }

        /// <summary>
        /// Lists active items whose Closing is below zero, over the fiscal-date-to-upto window.
        /// Data gathering and row filling match EmptyStockReport, and only the row test differs.
        /// </summary>
        private string NegativeStockReport(DateTime from, DateTime upto)
        {
            string data = Resources.closingstock.ToString();
            string html = ReportHelpers.GetBase(data, "<repeat>", "</repeat>");
            string repeat = ReportHelpers.GetString(data, "<repeat>", "</repeat>");
            Profile profile = Database.Result<Profile>(Database.Query("SELECT TOP 1 * FROM PROFILE")).FirstOrDefault();
            States state = States.GetData(Database.Select(new States() { Id = profile.StateId }).FirstOrDefault());

            html = html.Replace("{{TYPE}}", "Negative ");

            html = html.Replace("{{PATH}}", ReportHelpers.GetPath());

            html = html.Replace("{{COMPANY}}", profile.Name);
            html = html.Replace("{{ADDRESS}}", profile.Address);
            html = html.Replace("{{CITY}}", profile.City);
            html = html.Replace("{{PIN}}", profile.Pincode);
            html = html.Replace("{{STATE}}", state.Name);
            html = html.Replace("{{PHONE}}", profile.Phone);
            html = html.Replace("{{FAX}}", profile.Fax);
            html = html.Replace("{{MOBILE}}", profile.Mobile);
            html = html.Replace("{{EMAIL}}", profile.Email);
            html = html.Replace("{{WEBSITE}}", profile.Website);
            html = html.Replace("{{STATECODE}}", state.Code);
            html = html.Replace("{{GSTIN}}", profile.GSTin);

            // The window start is reset to the fiscal date, as in the other closing reports.
            from = profile.Fiscal;

            html = html.Replace("{{STARTDATE}}", "");
            html = html.Replace("{{FILTERVALUE}}", "");
            html = html.Replace("{{UPTO}}", upto.ToString("dd-MM-yyyy"));

            string inner = "";

            List<Stock> l = new List<Stock>();

            foreach (Items i in Database.GetList<Items>().Where(a => a.Status == 1).OrderBy(a => a.Name).ToList())
            {
                l.Add(new Stock() { Id = i.Id, HSNCode = i.HSNSAC, Name = i.Name, Opening = i.OpeningStockQuantity, UoM = i.Unit });
            }

            foreach (IDataRecord r in Database.Query(string.Format("SELECT ItemsId, SUM(Quantity) AS Total, AVG(Rate) AS Price FROM PurchaseDetails A RIGHT JOIN Purchases B ON B.Id=A.PurchaseId WHERE B.InvoiceDate>='{0}' AND B.InvoiceDate<='{1}' GROUP BY ItemsId", from.ToString("yyyy-MM-dd HH:mm:ss"), upto.ToString("yyyy-MM-dd HH:mm:ss"))))
            {
                try
                {
                    var item = l.Where(a => a.Id == (int)r[0]).FirstOrDefault();

                    if (item != null)
                    {
                        item.Purchases = (decimal)r[1];
                        item.LastPrice = (decimal)r[2];
                    }
                }
                catch (Exception) { }
            }

            foreach (IDataRecord r in Database.Query(string.Format("SELECT ItemsId, SUM(Quantity) AS Total FROM SaleDetails A RIGHT JOIN Sales B ON B.Id=A.SalesId WHERE B.InvoiceDate>='{0}' AND B.InvoiceDate<='{1}' GROUP BY ItemsId", from.ToString("yyyy-MM-dd HH:mm:ss"), upto.ToString("yyyy-MM-dd HH:mm:ss"))))
            {
                var item = l.Where(a => a.Id == (int)r[0]).FirstOrDefault();

                if (item != null)
                {
                    item.Sales = (decimal)r[1];
                }
            }

            foreach (IDataRecord r in Database.Query(string.Format("SELECT ItemsId, SUM(Quantity) AS Total FROM PurchaseReturnDetails A RIGHT JOIN PurchasesReturn B ON B.Id=A.PurchasesReturnId WHERE B.InvoiceDate>='{0}' AND B.InvoiceDate<='{1}' GROUP BY ItemsId", from.ToString("yyyy-MM-dd HH:mm:ss"), upto.ToString("yyyy-MM-dd HH:mm:ss"))))
            {
                var item = l.Where(a => a.Id == (int)r[0]).FirstOrDefault();

                if (item != null)
                {
                    item.PurchaseReturns = (decimal)r[1];
                }
            }

            foreach (IDataRecord r in Database.Query(string.Format("SELECT ItemsId, SUM(Quantity) AS Total FROM SaleReturnDetails A RIGHT JOIN SalesReturn B ON B.Id=A.SalesReturnId WHERE B.InvoiceDate>='{0}' AND B.InvoiceDate<='{1}' GROUP BY ItemsId", from.ToString("yyyy-MM-dd HH:mm:ss"), upto.ToString("yyyy-MM-dd HH:mm:ss"))))
            {
                var item = l.Where(a => a.Id == (int)r[0]).FirstOrDefault();

                if (item != null)
                {
                    item.SalesReturns = (decimal)r[1];
                }
            }

            int SNo = 0;
            decimal amt = 0;

            foreach (Stock k in l)
            {
                // Rows are kept only when Closing is negative.
                if (k.Closing < 0)
                {
                    string LinkName = "<a href='#ProductHistoryReport?id=" + k.Id + "&from=" + from.ToString("yyyy-MM-dd 00:00:00") + "&upto=" + upto.ToString("yyyy-MM-dd 23:59:59") + "'>" + k.Name + "</a>";
                    string srepeat = repeat;
                    SNo++;
                    srepeat = srepeat.Replace("{{SNO}}", SNo.ToString());
                    srepeat = srepeat.Replace("{{HSNSAC}}", k.HSNCode);
                    srepeat = srepeat.Replace("{{NAME}}", LinkName);
                    srepeat = srepeat.Replace("{{UOM}}", k.UoM);
                    srepeat = srepeat.Replace("{{OS}}", ReportHelpers.ZeroHyphen(k.Opening, "0"));
                    srepeat = srepeat.Replace("{{P}}", ReportHelpers.ZeroHyphen(k.Purchases, "0"));
                    srepeat = srepeat.Replace("{{S}}", ReportHelpers.ZeroHyphen(k.Sales, "0"));
                    srepeat = srepeat.Replace("{{PR}}", ReportHelpers.ZeroHyphen(k.PurchaseReturns, "0"));
                    srepeat = srepeat.Replace("{{SR}}", ReportHelpers.ZeroHyphen(k.SalesReturns, "0"));
                    srepeat = srepeat.Replace("{{CS}}", ReportHelpers.ZeroHyphen(k.Closing, "0"));
                    srepeat = srepeat.Replace("{{SV}}", ReportHelpers.ZeroHyphen(k.StockValue, "0.00"));
                    amt += k.StockValue;

                    inner += srepeat;
                }
            }

            html = html.Replace("{{TAMT}}", ReportHelpers.ZeroHyphen(amt, "0.00"));

            return html.Replace("<BASEREPEAT>", inner);
        }

        /// <summary>
        /// Lists active items whose Closing is above zero, over the fiscal-date-to-upto window. The
        /// zero, negative and positive tests of these three reports together place every active
        /// item in exactly one of them.
        /// </summary>
        private string PositiveStockReport(DateTime from, DateTime upto)
        {
            string data = Resources.closingstock.ToString();
            string html = ReportHelpers.GetBase(data, "<repeat>", "</repeat>");
            string repeat = ReportHelpers.GetString(data, "<repeat>", "</repeat>");
            Profile profile = Database.Result<Profile>(Database.Query("SELECT TOP 1 * FROM PROFILE")).FirstOrDefault();
            States state = States.GetData(Database.Select(new States() { Id = profile.StateId }).FirstOrDefault());

            html = html.Replace("{{TYPE}}", "Positive ");

            html = html.Replace("{{PATH}}", ReportHelpers.GetPath());

            html = html.Replace("{{COMPANY}}", profile.Name);
            html = html.Replace("{{ADDRESS}}", profile.Address);
            html = html.Replace("{{CITY}}", profile.City);
            html = html.Replace("{{PIN}}", profile.Pincode);
            html = html.Replace("{{STATE}}", state.Name);
            html = html.Replace("{{PHONE}}", profile.Phone);
            html = html.Replace("{{FAX}}", profile.Fax);
            html = html.Replace("{{MOBILE}}", profile.Mobile);
            html = html.Replace("{{EMAIL}}", profile.Email);
            html = html.Replace("{{WEBSITE}}", profile.Website);
            html = html.Replace("{{STATECODE}}", state.Code);
            html = html.Replace("{{GSTIN}}", profile.GSTin);

            // The window start is the fiscal date here too.
            from = profile.Fiscal;

            html = html.Replace("{{STARTDATE}}", "");
            html = html.Replace("{{FILTERVALUE}}", "");
            html = html.Replace("{{UPTO}}", upto.ToString("dd-MM-yyyy"));

            string inner = "";

            List<Stock> l = new List<Stock>();

            foreach (Items i in Database.GetList<Items>().Where(a => a.Status == 1).OrderBy(a => a.Name).ToList())
            {
                l.Add(new Stock() { Id = i.Id, HSNCode = i.HSNSAC, Name = i.Name, Opening = i.OpeningStockQuantity, UoM = i.Unit });
            }

            foreach (IDataRecord r in Database.Query(string.Format("SELECT ItemsId, SUM(Quantity) AS Total, AVG(Rate) AS Price FROM PurchaseDetails A RIGHT JOIN Purchases B ON B.Id=A.PurchaseId WHERE B.InvoiceDate>='{0}' AND B.InvoiceDate<='{1}' GROUP BY ItemsId", from.ToString("yyyy-MM-dd HH:mm:ss"), upto.ToString("yyyy-MM-dd HH:mm:ss"))))
            {
                try
                {
                    var item = l.Where(a => a.Id == (int)r[0]).FirstOrDefault();

                    if (item != null)
                    {
                        item.Purchases = (decimal)r[1];
                        item.LastPrice = (decimal)r[2];
                    }
                }
                catch (Exception) { }
            }

            foreach (IDataRecord r in Database.Query(string.Format("SELECT ItemsId, SUM(Quantity) AS Total FROM SaleDetails A RIGHT JOIN Sales B ON B.Id=A.SalesId WHERE B.InvoiceDate>='{0}' AND B.InvoiceDate<='{1}' GROUP BY ItemsId", from.ToString("yyyy-MM-dd HH:mm:ss"), upto.ToString("yyyy-MM-dd HH:mm:ss"))))
            {
                var item = l.Where(a => a.Id == (int)r[0]).FirstOrDefault();

                if (item != null)
                {
                    item.Sales = (decimal)r[1];
                }
            }

            foreach (IDataRecord r in Database.Query(string.Format("SELECT ItemsId, SUM(Quantity) AS Total FROM PurchaseReturnDetails A RIGHT JOIN PurchasesReturn B ON B.Id=A.PurchasesReturnId WHERE B.InvoiceDate>='{0}' AND B.InvoiceDate<='{1}' GROUP BY ItemsId", from.ToString("yyyy-MM-dd HH:mm:ss"), upto.ToString("yyyy-MM-dd HH:mm:ss"))))
            {
                var item = l.Where(a => a.Id == (int)r[0]).FirstOrDefault();

                if (item != null)
                {
                    item.PurchaseReturns = (decimal)r[1];
                }
            }

            foreach (IDataRecord r in Database.Query(string.Format("SELECT ItemsId, SUM(Quantity) AS Total FROM SaleReturnDetails A RIGHT JOIN SalesReturn B ON B.Id=A.SalesReturnId WHERE B.InvoiceDate>='{0}' AND B.InvoiceDate<='{1}' GROUP BY ItemsId", from.ToString("yyyy-MM-dd HH:mm:ss"), upto.ToString("yyyy-MM-dd HH:mm:ss"))))
            {
                var item = l.Where(a => a.Id == (int)r[0]).FirstOrDefault();

                if (item != null)
                {
                    item.SalesReturns = (decimal)r[1];
                }
            }

            int SNo = 0;
            decimal amt = 0;

            foreach (Stock k in l)
            {
                // This test is the complement of the empty and negative tests.
                if (k.Closing > 0)
                {
                    string LinkName = "<a href='#ProductHistoryReport?id=" + k.Id + "&from=" + from.ToString("yyyy-MM-dd 00:00:00") + "&upto=" + upto.ToString("yyyy-MM-dd 23:59:59") + "'>" + k.Name + "</a>";
                    string srepeat = repeat;
                    SNo++;
                    srepeat = srepeat.Replace("{{SNO}}", SNo.ToString());
                    srepeat = srepeat.Replace("{{HSNSAC}}", k.HSNCode);
                    srepeat = srepeat.Replace("{{NAME}}", LinkName);
                    srepeat = srepeat.Replace("{{UOM}}", k.UoM);
                    srepeat = srepeat.Replace("{{OS}}", ReportHelpers.ZeroHyphen(k.Opening, "0"));
                    srepeat = srepeat.Replace("{{P}}", ReportHelpers.ZeroHyphen(k.Purchases, "0"));
                    srepeat = srepeat.Replace("{{S}}", ReportHelpers.ZeroHyphen(k.Sales, "0"));
                    srepeat = srepeat.Replace("{{PR}}", ReportHelpers.ZeroHyphen(k.PurchaseReturns, "0"));
                    srepeat = srepeat.Replace("{{SR}}", ReportHelpers.ZeroHyphen(k.SalesReturns, "0"));
                    srepeat = srepeat.Replace("{{CS}}", ReportHelpers.ZeroHyphen(k.Closing, "0"));
                    srepeat = srepeat.Replace("{{SV}}", ReportHelpers.ZeroHyphen(k.StockValue, "0.00"));
                    amt += k.StockValue;

                    inner += srepeat;
                }
            }

            // TAMT sums the printed rows' StockValue.
            html = html.Replace("{{TAMT}}", ReportHelpers.ZeroHyphen(amt, "0.00"));

            return html.Replace("<BASEREPEAT>", inner);
        }

        /// <summary>
        /// Lists active items whose expiry falls within 60 days after upto, or has already passed,
        /// and whose Closing is above zero, over the fiscal-date-to-upto window. The item name is
        /// extended with the expiry month.
        /// </summary>
        private string ExpiringStockReport(DateTime from, DateTime upto)
        {
            string data = Resources.closingstock.ToString();
            string html = ReportHelpers.GetBase(data, "<repeat>", "</repeat>");
            string repeat = ReportHelpers.GetString(data, "<repeat>", "</repeat>");
            Profile profile = Database.Result<Profile>(Database.Query("SELECT TOP 1 * FROM PROFILE")).FirstOrDefault();
            States state = States.GetData(Database.Select(new States() { Id = profile.StateId }).FirstOrDefault());

            html = html.Replace("{{TYPE}}", "Expiring / Expired ");

            html = html.Replace("{{PATH}}", ReportHelpers.GetPath());

            html = html.Replace("{{COMPANY}}", profile.Name);
            html = html.Replace("{{ADDRESS}}", profile.Address);
            html = html.Replace("{{CITY}}", profile.City);
            html = html.Replace("{{PIN}}", profile.Pincode);
            html = html.Replace("{{STATE}}", state.Name);
            html = html.Replace("{{PHONE}}", profile.Phone);
            html = html.Replace("{{FAX}}", profile.Fax);
            html = html.Replace("{{MOBILE}}", profile.Mobile);
            html = html.Replace("{{EMAIL}}", profile.Email);
            html = html.Replace("{{WEBSITE}}", profile.Website);
            html = html.Replace("{{STATECODE}}", state.Code);
            html = html.Replace("{{GSTIN}}", profile.GSTin);

            from = profile.Fiscal;

            html = html.Replace("{{STARTDATE}}", "");
            html = html.Replace("{{FILTERVALUE}}", "");
            html = html.Replace("{{UPTO}}", upto.ToString("dd-MM-yyyy"));

            string inner = "";

            List<Stock> l = new List<Stock>();

            foreach (Items i in Database.GetList<Items>().Where(a => a.Status == 1).OrderBy(a => a.Name).ToList())
            {
                // Items whose expiry year is 1900 are left out. The cut-off is upto plus 60 days,
                // inclusive, with upto's time kept. Example: an item expiring 30 days after upto
                // is listed, one expiring 61 days after is not, and any item already expired by
                // upto is listed too.
                if (i.Expiry.Year!=1900 && i.Expiry <= upto.AddDays(60))
                {
                    // The displayed name carries HTML bold and the expiry in MMM/yy form.
                    l.Add(new Stock() { Id = i.Id, HSNCode = i.HSNSAC, Name = i.Name + " - Expiry: <b>" + i.Expiry.ToString("MMM/yy") + "</b>", Opening = i.OpeningStockQuantity, UoM = i.Unit });
                }
            }

            // Items outside the expiry list find no entry, so these queries only fill in the
            // selected items.
            foreach (IDataRecord r in Database.Query(string.Format("SELECT ItemsId, SUM(Quantity) AS Total, AVG(Rate) AS Price FROM PurchaseDetails A RIGHT JOIN Purchases B ON B.Id=A.PurchaseId WHERE B.InvoiceDate>='{0}' AND B.InvoiceDate<='{1}' GROUP BY ItemsId", from.ToString("yyyy-MM-dd HH:mm:ss"), upto.ToString("yyyy-MM-dd HH:mm:ss"))))
            {
                try
                {
                    var item = l.Where(a => a.Id == (int)r[0]).FirstOrDefault();

                    if (item != null)
                    {
                        item.Purchases = (decimal)r[1];
                        item.LastPrice = (decimal)r[2];
                    }
                }
                catch (Exception) { }
            }

            foreach (IDataRecord r in Database.Query(string.Format("SELECT ItemsId, SUM(Quantity) AS Total FROM SaleDetails A RIGHT JOIN Sales B ON B.Id=A.SalesId WHERE B.InvoiceDate>='{0}' AND B.InvoiceDate<='{1}' GROUP BY ItemsId", from.ToString("yyyy-MM-dd HH:mm:ss"), upto.ToString("yyyy-MM-dd HH:mm:ss"))))
            {
                var item = l.Where(a => a.Id == (int)r[0]).FirstOrDefault();

                if (item != null)
                {
                    item.Sales = (decimal)r[1];
                }
            }

            foreach (IDataRecord r in Database.Query(string.Format("SELECT ItemsId, SUM(Quantity) AS Total FROM PurchaseReturnDetails A RIGHT JOIN PurchasesReturn B ON B.Id=A.PurchasesReturnId WHERE B.InvoiceDate>='{0}' AND B.InvoiceDate<='{1}' GROUP BY ItemsId", from.ToString("yyyy-MM-dd HH:mm:ss"), upto.ToString("yyyy-MM-dd HH:mm:ss"))))
            {
                var item = l.Where(a => a.Id == (int)r[0]).FirstOrDefault();

                if (item != null)
                {
                    item.PurchaseReturns = (decimal)r[1];
                }
            }

            foreach (IDataRecord r in Database.Query(string.Format("SELECT ItemsId, SUM(Quantity) AS Total FROM SaleReturnDetails A RIGHT JOIN SalesReturn B ON B.Id=A.SalesReturnId WHERE B.InvoiceDate>='{0}' AND B.InvoiceDate<='{1}' GROUP BY ItemsId", from.ToString("yyyy-MM-dd HH:mm:ss"), upto.ToString("yyyy-MM-dd HH:mm:ss"))))
            {
                var item = l.Where(a => a.Id == (int)r[0]).FirstOrDefault();

                if (item != null)
                {
                    item.SalesReturns = (decimal)r[1];
                }
            }

            // SNo numbers only the printed expiring items.
            int SNo = 0;
            decimal amt = 0;

            foreach (Stock k in l)
            {
                // Of the expiring items, those still in stock are printed.
                if (k.Closing > 0)
                {
                    // k.Name already holds the expiry markup added above, so it appears inside the
                    // link text.
                    string LinkName = "<a href='#ProductHistoryReport?id=" + k.Id + "&from=" + from.ToString("yyyy-MM-dd 00:00:00") + "&upto=" + upto.ToString("yyyy-MM-dd 23:59:59") + "'>" + k.Name + "</a>";
                    string srepeat = repeat;
                    SNo++;
                    srepeat = srepeat.Replace("{{SNO}}", SNo.ToString());
                    srepeat = srepeat.Replace("{{HSNSAC}}", k.HSNCode);
                    srepeat = srepeat.Replace("{{NAME}}", LinkName);
                    srepeat = srepeat.Replace("{{UOM}}", k.UoM);
                    srepeat = srepeat.Replace("{{OS}}", ReportHelpers.ZeroHyphen(k.Opening, "0"));
                    srepeat = srepeat.Replace("{{P}}", ReportHelpers.ZeroHyphen(k.Purchases, "0"));
                    srepeat = srepeat.Replace("{{S}}", ReportHelpers.ZeroHyphen(k.Sales, "0"));
                    srepeat = srepeat.Replace("{{PR}}", ReportHelpers.ZeroHyphen(k.PurchaseReturns, "0"));
                    srepeat = srepeat.Replace("{{SR}}", ReportHelpers.ZeroHyphen(k.SalesReturns, "0"));
                    srepeat = srepeat.Replace("{{CS}}", ReportHelpers.ZeroHyphen(k.Closing, "0"));
                    srepeat = srepeat.Replace("{{SV}}", ReportHelpers.ZeroHyphen(k.StockValue, "0.00"));
                    amt += k.StockValue;

                    inner += srepeat;
                }
            }

            html = html.Replace("{{TAMT}}", ReportHelpers.ZeroHyphen(amt, "0.00"));

            return html.Replace("<BASEREPEAT>", inner);
        }

        /// <summary>
        /// Returns one item's opening quantity plus purchases and sales returns, minus purchase
        /// returns and sales, for invoices from the start of the from day to the end of the upto
        /// day. Example: opening 10, purchases 5, purchase returns 1, sales 8 and sales returns 2
        /// give 10 + 5 - 1 - 8 + 2 = 8. An unknown ProductId returns 0.
        /// </summary>
        public static decimal GetProductCurrentStock(int ProductId, DateTime from, DateTime upto)
        {
            decimal total = 0;

            // Reads the item list through Items.GetList and takes the first item with that Id, or
            // null.
            Items item = Items.GetList().Where(a => a.Id == ProductId).Take(1).FirstOrDefault();

            if (item == null)
            {
                return 0;
            }

            // The stored opening quantity is the starting point whatever from is. Movements dated
            // before from are not added to it.
            total = item.OpeningStockQuantity;

            // SUM without GROUP BY returns one row, which holds NULL when no line matches. The
            // NULL test lets an item with no purchases add nothing, and Convert.ToDecimal accepts
            // whatever numeric type the sum comes back as.
            IEnumerable<IDataRecord> r = Database.Query(string.Format("SELECT SUM(Quantity) FROM PurchaseDetails A LEFT JOIN Purchases B ON B.Id = A.PurchaseId WHERE ItemsId={2} AND (B.InvoiceDate>='{0}' AND B.InvoiceDate<='{1}')", from.ToString("yyyy-MM-dd 00:00:00"), upto.ToString("yyyy-MM-dd 23:59:59"), item.Id));
            if (r.FirstOrDefault()[0] != DBNull.Value)
            {
                total += Convert.ToDecimal(r.FirstOrDefault()[0]);
            }

            // Purchase returns are subtracted, with the same NULL test.
            r = Database.Query(string.Format("SELECT SUM(Quantity) FROM PurchaseReturnDetails A LEFT JOIN PurchasesReturn B ON B.Id = A.PurchasesReturnId WHERE ItemsId={2} AND (B.InvoiceDate>='{0}' AND B.InvoiceDate<='{1}')", from.ToString("yyyy-MM-dd 00:00:00"), upto.ToString("yyyy-MM-dd 23:59:59"), item.Id));
            if (r.FirstOrDefault()[0] != DBNull.Value)
            {
                total -= Convert.ToDecimal(r.FirstOrDefault()[0]);
            }

            // Sales are subtracted from the stock.
            r = Database.Query(string.Format("SELECT SUM(Quantity) FROM SaleDetails A LEFT JOIN Sales B ON B.Id = A.SalesId WHERE ItemsId={2} AND (B.InvoiceDate>='{0}' AND B.InvoiceDate<='{1}')", from.ToString("yyyy-MM-dd 00:00:00"), upto.ToString("yyyy-MM-dd 23:59:59"), item.Id));
            if (r.FirstOrDefault()[0] != DBNull.Value)
            {
                total -= Convert.ToDecimal(r.FirstOrDefault()[0]);
            }

            // Sales returns are added back to the stock.
            r = Database.Query(string.Format("SELECT SUM(Quantity) FROM SaleReturnDetails A LEFT JOIN SalesReturn B ON B.Id = A.SalesReturnId WHERE ItemsId={2} AND (B.InvoiceDate>='{0}' AND B.InvoiceDate<='{1}')", from.ToString("yyyy-MM-dd 00:00:00"), upto.ToString("yyyy-MM-dd 23:59:59"), item.Id));
            if (r.FirstOrDefault()[0] != DBNull.Value)
            {
                total += Convert.ToDecimal(r.FirstOrDefault()[0]);
            }

            return total;
        }
    }
}

/*
 * Builds HTML sales reports by filling placeholders in stored templates. Prepare uses the report
 * type id to pick one of four private builders. Each builder loads its template resource,
 * separates one or two row blocks, and fills the company header from the first PROFILE row and its
 * state. It then appends one filled copy of a row block for each result row. Three of the builders
 * render a sales section and a sales-return section over the same date range, each with its own
 * totals, and end with net figures equal to sales minus returns. All data is read again from
 * Database on each call, and nothing is kept between calls.
 */
using Simplify.Core.DataHelpers;
using Simplify.Core.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;

namespace Simplify.Reports {
    /// <summary>
    /// The class holds no fields. Each call to Prepare reads the database and returns the complete
    /// report markup as one string, so it can be called again with other ranges.
    /// </summary>
    public class SalesReport {
        #region Prepare
        /// <summary>
        /// Product-wise, manufacturer-wise and category-wise reports share one builder, which uses
        /// ReportTypeId to choose its heading and item filter. filterValue only reaches that
        /// builder. An id that matches no case falls through and returns the empty string held in
        /// w.
        /// </summary>
        public string Prepare(int ReportTypeId, DateTime from, DateTime upto, string filterValue = "") {
            string w = "";

            switch (ReportTypeId) {
                case (int)ReportType.ProductWiseSales: case (int)ReportType.ManufacturerWiseSales: case (int)ReportType.ItemCategoryWiseSales:
                    // The raw type id is passed on because ProductWiseSales tells the three
                    // grouped report types apart by it.
                    return ProductWiseSales(from, upto, ReportTypeId, filterValue);
                case (int)ReportType.InvoiceWiseSales:
                    return InvoiceWiseSales(from, upto);
                case (int)ReportType.TaxWiseSalesRegister:
                    return TaxWiseSales(from, upto);
                case (int)ReportType.PendingInvoices:
                    return PendingInvoices(from, upto);
            }

            return w;
        }
        #endregion
        #region ProductWiseSales
        /// <summary>
        /// Sums sale lines dated in [from, upto] per item id, then names each item from the item
        /// table. For manufacturer or category reports, the item table is first narrowed to
        /// filterValue, and any summed item with no match loses its row; this is how the filter
        /// takes effect. Sales returns in the same range go through the same steps into the second
        /// row block. The net section subtracts the return totals from the sales totals.
        /// </summary>
        private string ProductWiseSales(DateTime from, DateTime upto, int reportType, string filterValue) {
            string w = Resources.sales1.ToString();

            // The later Replace calls on <BASEREPEAT> and <BASEREPEAT2> expect GetBase to leave
            // those markers where the blocks were. The empty suffix and the "2" suffix match the
            // two marker names.
            string GetData = ReportHelpers.GetBase(w, "<repeat>", "</repeat>", "");
            GetData = ReportHelpers.GetBase(GetData, "<repeat2>", "</repeat2>", "2");

            // The row templates are read from the untouched w rather than GetData, so they keep
            // their own row placeholders. Each row below starts from a fresh copy.
            string BaseRepeat = ReportHelpers.GetString(w, "<repeat>", "</repeat>");
            string BaseRepeat2 = ReportHelpers.GetString(w, "<repeat2>", "</repeat2>");

            // The PROFILE table must hold a row, and its StateId must match a States record,
            // because company and state are used below without checks.
            Profile company = Database.Result<Profile>(Database.Query("SELECT TOP 1 * FROM PROFILE")).FirstOrDefault();
            States state = States.GetData(Database.Select(new States { Id = company.StateId }).FirstOrDefault());

            // The header is filled on GetData before any rows are inserted, so these replacements
            // never touch row text.
            GetData = GetData.Replace("{{PATH}}", ReportHelpers.GetPath());
            GetData = GetData.Replace("{{COMPANY}}", company.Name);
            GetData = GetData.Replace("{{ADDRESS}}", company.Address);
            GetData = GetData.Replace("{{CITY}}", company.City);
            GetData = GetData.Replace("{{PIN}}", company.Pincode);
            GetData = GetData.Replace("{{STATE}}", state.Name);
            GetData = GetData.Replace("{{PHONE}}", company.Phone);
            GetData = GetData.Replace("{{FAX}}", company.Fax);
            GetData = GetData.Replace("{{MOBILE}}", company.Mobile);
            GetData = GetData.Replace("{{EMAIL}}", company.Email);
            GetData = GetData.Replace("{{WEBSITE}}", company.Website);
            GetData = GetData.Replace("{{STATECODE}}", state.Code);
            GetData = GetData.Replace("{{GSTIN}}", company.GSTin);
            // Both bounds print as dd-MM-yyyy. The queries below treat the same bounds as
            // inclusive.
            GetData = GetData.Replace("{{FROM}}", from.ToString("dd-MM-yyyy"));
            GetData = GetData.Replace("{{UPTO}}", upto.ToString("dd-MM-yyyy"));
            // {{TYPE}} reads Manufacturer or Product for those two types and Category for any
            // other type; from Prepare, that can only be ItemCategoryWiseSales.
            GetData = GetData.Replace("{{TYPE}}", reportType == (int)ReportType.ManufacturerWiseSales ? "Manufacturer" : reportType == (int)ReportType.ProductWiseSales ? "Product" : "Category");
            // An empty filterValue leaves no heading. Any other value is wrapped as is in an h1
            // element.
            GetData = GetData.Replace("{{FILTERVALUE}}", filterValue != "" ? "<h1>" + filterValue + "</h1>" : "");

            string Reportable = "";

            // Holds one entry per detail line before grouping, so one item can appear many times
            // here.
            List<ProductSaleReport> Items = new List<ProductSaleReport>();

            // Both bounds are inclusive, so an invoice dated exactly at upto is counted.
            IEnumerable<Sales> Sales = Database.GetList<Sales>().Where(a1 => a1.InvoiceDate >= from && a1.InvoiceDate <= upto);

            IEnumerable<SaleDetails> SalesDetails = Database.GetList<SaleDetails>();

            // Each detail line becomes one entry with Amount = Quantity × Rate − Discount; for
            // example, 3 units at 100 with a discount of 20 give 280. Each sale scans the whole
            // detail list again to find its own lines.
            foreach (var sale in Sales) {
                foreach (var item in SalesDetails.Where(a => a.SalesId == sale.Id)) {
                    Items.Add(new ProductSaleReport() { Id = item.ItemsId, Quantity = item.Quantity, Discount = item.Discount, Amount = (item.Quantity * item.Rate - item.Discount) });
                }
            }

            IEnumerable<Items> ItemSource = Database.GetList<Items>();

            // For ProductWiseSales, ItemSource stays unfiltered. For the other two types, only
            // items whose Manufacturer or Category equals filterValue exactly, with case, remain.
            if (reportType == (int)ReportType.ManufacturerWiseSales) {
                ItemSource = ItemSource.Where(a => a.Manufacturer == filterValue);
            } else if (reportType == (int)ReportType.ItemCategoryWiseSales) {
                ItemSource = ItemSource.Where(a => a.Category == filterValue);
            }

            List<ProductSaleReport> FinalResult = new List<ProductSaleReport>();

            // Builds one entry per item id the first time the id is seen, summing all of that id's
            // entries; the FirstOrDefault check skips later entries for the same id. For example,
            // lines for item 7 with (qty 2, amount 200, discount 0) and (qty 1, amount 90,
            // discount 10) become one entry with qty 3, amount 290 and discount 10. Rows keep the
            // order in which each id first appears.
            foreach (var item in Items) {
                if (FinalResult.FirstOrDefault(a => a.Id == item.Id) == null) {
                    FinalResult.Add(new ProductSaleReport() { Id = item.Id, Quantity = Items.Where(a => a.Id == item.Id).Sum(a => a.Quantity), Amount = Items.Where(a => a.Id == item.Id).Sum(a => a.Amount), Discount = Items.Where(a => a.Id == item.Id).Sum(a => a.Discount) });
                }
            }

            // Copies the HSN/SAC code, name and unit from the matching item. Ids missing from
            // ItemSource, whether filtered out or absent, keep a null Name.
            foreach (var item in FinalResult) {
                Items items = ItemSource.FirstOrDefault(a => a.Id == item.Id);

                if (items != null) {
                    item.HSNCode = items.HSNSAC;
                    item.Name = items.Name;
                    item.UoM = items.Unit;
                }
            }

            // i numbers the rows, and the two totals collect the discount and amount of the listed
            // rows only.
            int i = 0;
            decimal TotalDiscount = 0;
            decimal TotalAmount = 0;

            // Dropping entries with a null Name removes items outside the manufacturer or category
            // filter, so the rows and totals below cover only matching items. An item whose own
            // stored Name is null is dropped the same way.
            FinalResult = FinalResult.Where(a => a.Name != null).ToList();

            // Serial numbers count only the rows that survive the filter, starting at 1.
            foreach (var item in FinalResult) {
                string repeat = BaseRepeat;

                i += 1;

                repeat = repeat.Replace("{{SNO}}", i.ToString());
                repeat = repeat.Replace("{{HSNSAC}}", item.HSNCode);
                repeat = repeat.Replace("{{NAME}}", item.Name);
                repeat = repeat.Replace("{{QTY}}", ReportHelpers.ZeroHyphen(item.Quantity, "N2"));
                // UoM is converted with ToString, so each listed item needs a unit value.
                repeat = repeat.Replace("{{UOM}}", item.UoM.ToString());
                repeat = repeat.Replace("{{RATE}}", ReportHelpers.ZeroHyphen(item.Rate, "N2"));
                repeat = repeat.Replace("{{DISC}}", ReportHelpers.ZeroHyphen(item.Discount, "N2"));
                repeat = repeat.Replace("{{AMT}}", ReportHelpers.ZeroHyphen(item.Amount, "N2"));

                // Totals add up the grouped rows, so they equal the sum of the line amounts and
                // discounts of the listed items.
                TotalDiscount += item.Discount;
                TotalAmount += item.Amount;

                Reportable += repeat;
            }

            GetData = GetData.Replace("{{TDISC}}", ReportHelpers.ZeroHyphen(TotalDiscount, "N2"));
            GetData = GetData.Replace("{{TAMT}}", ReportHelpers.ZeroHyphen(TotalAmount, "N2"));
            GetData = GetData.Replace("<BASEREPEAT>", Reportable);

            /* Sales Return */
            Reportable = "";

            // Items, FinalResult and i are reused for returns, and each is reset first so that no
            // sales entries carry into the return section. ItemSource is reused as is, so returns
            // get the same manufacturer or category filter.
            Items = new List<ProductSaleReport>();

            // Returns are chosen by their own InvoiceDate within the same inclusive range.
            IEnumerable<SalesReturn> SalesReturn = Database.GetList<SalesReturn>().Where(a1 => a1.InvoiceDate >= from && a1.InvoiceDate <= upto);

            IEnumerable<SaleReturnDetails> SalesReturnDetails = Database.GetList<SaleReturnDetails>();

            foreach (var sale in SalesReturn) {
                // Return lines are matched by SalesReturnId and valued with the same Quantity ×
                // Rate − Discount formula.
                foreach (var item in SalesReturnDetails.Where(a => a.SalesReturnId == sale.Id)) {
                    Items.Add(new ProductSaleReport() { Id = item.ItemsId, Quantity = item.Quantity, Discount = item.Discount, Amount = (item.Quantity * item.Rate - item.Discount) });
                }
            }

            // Same first-seen grouping per item id as for sales, applied to the return entries
            // only.
            FinalResult = new List<ProductSaleReport>();

            foreach (var item in Items) {
                if (FinalResult.FirstOrDefault(a => a.Id == item.Id) == null) {
                    FinalResult.Add(new ProductSaleReport() { Id = item.Id, Quantity = Items.Where(a => a.Id == item.Id).Sum(a => a.Quantity), Amount = Items.Where(a => a.Id == item.Id).Sum(a => a.Amount), Discount = Items.Where(a => a.Id == item.Id).Sum(a => a.Discount) });
                }
            }

            foreach (var item in FinalResult) {
                Items items = ItemSource.FirstOrDefault(a => a.Id == item.Id);

                if (items != null) {
                    item.HSNCode = items.HSNSAC;
                    item.Name = items.Name;
                    item.UoM = items.Unit;
                }
            }

            // The return totals get separate R-prefixed accumulators so the sales totals survive
            // for the net lines.
            i = 0;
            decimal RTotalDiscount = 0;
            decimal RTotalAmount = 0;

            FinalResult = FinalResult.Where(a => a.Name != null).ToList();

            foreach (var item in FinalResult) {
                // Return rows fill BaseRepeat2, whose placeholders carry an R prefix, and
                // numbering restarts at 1.
                string repeat = BaseRepeat2;

                i += 1;

                repeat = repeat.Replace("{{RSNO}}", i.ToString());
                repeat = repeat.Replace("{{RHSNSAC}}", item.HSNCode);
                repeat = repeat.Replace("{{RNAME}}", item.Name);
                repeat = repeat.Replace("{{RQTY}}", ReportHelpers.ZeroHyphen(item.Quantity, "N2"));
                repeat = repeat.Replace("{{RUOM}}", item.UoM.ToString());
                repeat = repeat.Replace("{{RRATE}}", ReportHelpers.ZeroHyphen(item.Rate, "N2"));
                repeat = repeat.Replace("{{RDISC}}", ReportHelpers.ZeroHyphen(item.Discount, "N2"));
                repeat = repeat.Replace("{{RAMT}}", ReportHelpers.ZeroHyphen(item.Amount, "N2"));

                RTotalDiscount += item.Discount;
                RTotalAmount += item.Amount;

                Reportable += repeat;
            }

            GetData = GetData.Replace("{{RTDISC}}", ReportHelpers.ZeroHyphen(RTotalDiscount, "N2"));
            GetData = GetData.Replace("{{RTAMT}}", ReportHelpers.ZeroHyphen(RTotalAmount, "N2"));
            // The return rows go into the second marker, so the two sections never mix.
            GetData = GetData.Replace("<BASEREPEAT2>", Reportable);

            /* calculation*/
            GetData = GetData.Replace("{{NTDISC}}", ReportHelpers.ZeroHyphen(TotalDiscount - RTotalDiscount, "N2"));
            // Net figures are sales totals minus return totals. Sales of 1,000.00 against returns
            // of 150.00 give 850.00, and returns larger than sales give a negative figure.
            GetData = GetData.Replace("{{NTAMT}}", ReportHelpers.ZeroHyphen(TotalAmount - RTotalAmount, "N2"));


            return GetData;
        }
        #endregion
        #region InvoiceWiseSales
        /// <summary>
        /// Lists every sale invoice in [from, upto] as its own row using the amounts stored on the
        /// invoice; ProductWiseSales instead works amounts out again from the lines. Sales returns
        /// in the range fill the second block, and the net totals subtract each return column from
        /// the matching sale column.
        /// </summary>
        private string InvoiceWiseSales(DateTime from, DateTime upto) {
            string w = Resources.sales2.ToString();

            string GetData = ReportHelpers.GetBase(w, "<repeat>", "</repeat>", "");
            GetData = ReportHelpers.GetBase(GetData, "<repeat2>", "</repeat2>", "2");

            string BaseRepeat = ReportHelpers.GetString(w, "<repeat>", "</repeat>");
            string BaseRepeat2 = ReportHelpers.GetString(w, "<repeat2>", "</repeat2>");

            Profile company = Database.Result<Profile>(Database.Query("SELECT TOP 1 * FROM PROFILE")).FirstOrDefault();
            // The PROFILE row and its state must exist here as well, because both are used without
            // checks.
            States state = States.GetData(Database.Select(new States { Id = company.StateId }).FirstOrDefault());

            GetData = GetData.Replace("{{PATH}}", ReportHelpers.GetPath());
            GetData = GetData.Replace("{{COMPANY}}", company.Name);
            GetData = GetData.Replace("{{ADDRESS}}", company.Address);
            GetData = GetData.Replace("{{CITY}}", company.City);
            GetData = GetData.Replace("{{PIN}}", company.Pincode);
            GetData = GetData.Replace("{{STATE}}", state.Name);
            GetData = GetData.Replace("{{PHONE}}", company.Phone);
            GetData = GetData.Replace("{{FAX}}", company.Fax);
            GetData = GetData.Replace("{{MOBILE}}", company.Mobile);
            GetData = GetData.Replace("{{EMAIL}}", company.Email);
            GetData = GetData.Replace("{{WEBSITE}}", company.Website);
            GetData = GetData.Replace("{{STATECODE}}", state.Code);
            GetData = GetData.Replace("{{GSTIN}}", company.GSTin);
            GetData = GetData.Replace("{{FROM}}", from.ToString("dd-MM-yyyy"));
            GetData = GetData.Replace("{{UPTO}}", upto.ToString("dd-MM-yyyy"));

            string Reportable = "";

            // Five accumulators follow the five amount columns of a row, so each total is the
            // plain sum of the values printed above it.
            int i = 0;
            decimal TotalBasicAmount = 0;
            decimal TotalTaxAmount = 0;
            decimal TotalDisocunt = 0;
            decimal TotalCharges = 0;
            decimal TotalInvoiceValue = 0;

            // Rows follow the order that Database.GetList returns; no sorting is applied.
            IEnumerable<Sales> Item = Database.GetList<Sales>().Where(a => a.InvoiceDate >= from && a.InvoiceDate <= upto);

            foreach (var item in Item) {
                string repeat = BaseRepeat;

                i += 1;

                repeat = repeat.Replace("{{SNO}}", i.ToString());

                // The link carries the record Id after #GotoSales?id=, while the visible text is
                // InvoiceNo.
                string InvoiceNo = string.Format("<a href='#GotoSales?id={0}'>{1}</a>", item.Id, item.InvoiceNo);

                repeat = repeat.Replace("{{INO}}", InvoiceNo);
                repeat = repeat.Replace("{{IDATE}}", item.InvoiceDate.ToString("dd-MM-yyyy"));
                // The ledger link passes from and upto through string.Format's default DateTime
                // text, which follows the current culture and includes the time, unlike the
                // dd-MM-yyyy used for display. BilledTo must be set on every sale in the range.
                string Name = string.Format("<a href='#LedgerReport?id={0}&from={1}&upto={2}'>{3}</a>", item.BilledTo.LedgerId, from, upto, item.BilledTo.Name);
                repeat = repeat.Replace("{{NAME}}", Name);
                repeat = repeat.Replace("{{GST}}", item.BilledTo.GSTin);
                repeat = repeat.Replace("{{BAMT}}", ReportHelpers.ZeroHyphen(item.BasicAmount, "N2"));
                repeat = repeat.Replace("{{TAMT}}", ReportHelpers.ZeroHyphen(item.InvoiceTaxes, "N2"));
                repeat = repeat.Replace("{{DAMT}}", ReportHelpers.ZeroHyphen(item.InvoiceDiscount, "N2"));
                repeat = repeat.Replace("{{OAMT}}", ReportHelpers.ZeroHyphen(item.InvoiceCharges, "N2"));
                repeat = repeat.Replace("{{IAMT}}", ReportHelpers.ZeroHyphen(item.InvoiceValue, "N2"));

                // Totals add up the stored invoice figures directly, so they match the printed
                // rows exactly.
                TotalBasicAmount += item.BasicAmount;
                TotalTaxAmount += item.InvoiceTaxes;
                TotalDisocunt += item.InvoiceDiscount;
                TotalCharges += item.InvoiceCharges;
                TotalInvoiceValue += item.InvoiceValue;

                Reportable += repeat;
            }

            GetData = GetData.Replace("{{TBAMT}}", ReportHelpers.ZeroHyphen(TotalBasicAmount, "N2"));
            GetData = GetData.Replace("{{TTAMT}}", ReportHelpers.ZeroHyphen(TotalTaxAmount, "N2"));
            GetData = GetData.Replace("{{TDAMT}}", ReportHelpers.ZeroHyphen(TotalDisocunt, "N2"));
            GetData = GetData.Replace("{{TOAMT}}", ReportHelpers.ZeroHyphen(TotalCharges, "N2"));
            GetData = GetData.Replace("{{TIAMT}}", ReportHelpers.ZeroHyphen(TotalInvoiceValue, "N2"));

            GetData = GetData.Replace("<BASEREPEAT>", Reportable);
            // Reportable is cleared because it now collects the return rows.
            Reportable = "";


            /* Sales Return */
            i = 0;
            // Returns have their own S-prefixed accumulators so the sale totals stay intact for
            // the net lines at the end.
            decimal STotalBasicAmount = 0;
            decimal STotalTaxAmount = 0;
            decimal STotalDisocunt = 0;
            decimal STotalCharges = 0;
            decimal STotalInvoiceValue = 0;

            // Returns are filtered by their own InvoiceDate with the same inclusive bounds. Their
            // links use #GotoSalesReturn instead of #GotoSales and also need BilledTo set.
            IEnumerable<Simplify.Core.Models.SalesReturn> SalesReturn = Database.GetList<Simplify.Core.Models.SalesReturn>().Where(a => a.InvoiceDate >= from && a.InvoiceDate <= upto);

            // Return numbering restarts at 1 because i was reset before this loop.
            foreach (var item in SalesReturn) {
                string repeat = BaseRepeat2;

                i += 1;

                repeat = repeat.Replace("{{RSNO}}", i.ToString());

                string InvoiceNo = string.Format("<a href='#GotoSalesReturn?id={0}'>{1}</a>", item.Id, item.InvoiceNo);

                repeat = repeat.Replace("{{RINO}}", InvoiceNo);
                repeat = repeat.Replace("{{RIDATE}}", item.InvoiceDate.ToString("dd-MM-yyyy"));
                string Name = string.Format("<a href='#LedgerReport?id={0}&from={1}&upto={2}'>{3}</a>", item.BilledTo.LedgerId, from, upto, item.BilledTo.Name);
                repeat = repeat.Replace("{{RNAME}}", Name);
                repeat = repeat.Replace("{{RGST}}", item.BilledTo.GSTin);
                repeat = repeat.Replace("{{RBAMT}}", ReportHelpers.ZeroHyphen(item.BasicAmount, "N2"));
                repeat = repeat.Replace("{{RTAMT}}", ReportHelpers.ZeroHyphen(item.InvoiceTaxes, "N2"));
                repeat = repeat.Replace("{{RDAMT}}", ReportHelpers.ZeroHyphen(item.InvoiceDiscount, "N2"));
                repeat = repeat.Replace("{{ROAMT}}", ReportHelpers.ZeroHyphen(item.InvoiceCharges, "N2"));
                repeat = repeat.Replace("{{RIAMT}}", ReportHelpers.ZeroHyphen(item.InvoiceValue, "N2"));

                STotalBasicAmount += item.BasicAmount;
                STotalTaxAmount += item.InvoiceTaxes;
                STotalDisocunt += item.InvoiceDiscount;
                STotalCharges += item.InvoiceCharges;
                STotalInvoiceValue += item.InvoiceValue;

                Reportable += repeat;
            }

            /* Sales Return Total */
            GetData = GetData.Replace("{{RTBAMT}}", ReportHelpers.ZeroHyphen(STotalBasicAmount, "N2"));
            // Return totals are written to R-prefixed header placeholders before the return rows
            // are inserted.
            GetData = GetData.Replace("{{RTTAMT}}", ReportHelpers.ZeroHyphen(STotalTaxAmount, "N2"));
            GetData = GetData.Replace("{{RTDAMT}}", ReportHelpers.ZeroHyphen(STotalDisocunt, "N2"));
            GetData = GetData.Replace("{{RTOAMT}}", ReportHelpers.ZeroHyphen(STotalCharges, "N2"));
            GetData = GetData.Replace("{{RTIAMT}}", ReportHelpers.ZeroHyphen(STotalInvoiceValue, "N2"));

            GetData = GetData.Replace("<BASEREPEAT2>", Reportable);

            // Each net figure is the sale total minus the return total for its column; for
            // example, invoice values of 5,000.00 and returns of 600.00 give {{NTIAMT}} 4,400.00.
            GetData = GetData.Replace("{{NTBAMT}}", ReportHelpers.ZeroHyphen(TotalBasicAmount - STotalBasicAmount, "N2"));
            GetData = GetData.Replace("{{NTTAMT}}", ReportHelpers.ZeroHyphen(TotalTaxAmount - STotalTaxAmount, "N2"));
            GetData = GetData.Replace("{{NTDAMT}}", ReportHelpers.ZeroHyphen(TotalDisocunt - STotalDisocunt, "N2"));
            GetData = GetData.Replace("{{NTOAMT}}", ReportHelpers.ZeroHyphen(TotalCharges - STotalCharges, "N2"));
            GetData = GetData.Replace("{{NTIAMT}}", ReportHelpers.ZeroHyphen(TotalInvoiceValue - STotalInvoiceValue, "N2"));

            return GetData;
        }
        #endregion
        #region TaxWiseSales
        /// <summary>
        /// Groups sale line values by GST rate and splits each rate into local and interstate
        /// columns, using the sale's InterstateSale flag. Local lines are keyed by CGST + SGST and
        /// interstate lines by IGST, so a rate used both ways ends up in one row. The same steps
        /// run for sales returns, and the net section subtracts the return totals from the sale
        /// totals.
        /// </summary>
        private string TaxWiseSales(DateTime from, DateTime upto) {
            string w = Resources.sales3.ToString();

            string GetData = ReportHelpers.GetBase(w, "<repeat>", "</repeat>", "");
            GetData = ReportHelpers.GetBase(GetData, "<repeat2>", "</repeat2>", "2");

            string BaseRepeat = ReportHelpers.GetString(w, "<repeat>", "</repeat>");
            string BaseRepeat2 = ReportHelpers.GetString(w, "<repeat2>", "</repeat2>");

            Profile company = Database.Result<Profile>(Database.Query("SELECT TOP 1 * FROM PROFILE")).FirstOrDefault();
            States state = States.GetData(Database.Select(new States { Id = company.StateId }).FirstOrDefault());

            GetData = GetData.Replace("{{PATH}}", ReportHelpers.GetPath());
            GetData = GetData.Replace("{{COMPANY}}", company.Name);
            GetData = GetData.Replace("{{ADDRESS}}", company.Address);
            GetData = GetData.Replace("{{CITY}}", company.City);
            GetData = GetData.Replace("{{PIN}}", company.Pincode);
            GetData = GetData.Replace("{{STATE}}", state.Name);
            GetData = GetData.Replace("{{PHONE}}", company.Phone);
            GetData = GetData.Replace("{{FAX}}", company.Fax);
            GetData = GetData.Replace("{{MOBILE}}", company.Mobile);
            GetData = GetData.Replace("{{EMAIL}}", company.Email);
            GetData = GetData.Replace("{{WEBSITE}}", company.Website);
            GetData = GetData.Replace("{{STATECODE}}", state.Code);
            GetData = GetData.Replace("{{GSTIN}}", company.GSTin);
            GetData = GetData.Replace("{{FROM}}", from.ToString("dd-MM-yyyy"));
            GetData = GetData.Replace("{{UPTO}}", upto.ToString("dd-MM-yyyy"));

            string Reportable = "";

            // isLocal is set again for every sale before its lines are read, so this starting
            // value of true never reaches a line.
            bool isLocal = true;

            /* Sales Result */
            List<TaxWiseReport> Items = new List<TaxWiseReport>();

            IEnumerable<Sales> Sales = Database.GetList<Sales>().Where(a => a.InvoiceDate >= from && a.InvoiceDate <= upto);

            IEnumerable<SaleDetails> SalesDetails = Database.GetList<SaleDetails>();

            foreach (var sale in Sales) {
                // Only InterstateSale == 1 counts as interstate; 0 or any other value is treated
                // as local.
                isLocal = sale.InterstateSale == 1 ? false : true;

                foreach (var item in SalesDetails.Where(a => a.SalesId == sale.Id)) {
                    if (isLocal) {
                        // A local line gets rate = CGST + SGST (for example 9 + 9 = 18) and tax =
                        // CGSTAmount + SGSTAmount, and its interstate fields stay at their
                        // defaults. An interstate line does the reverse, using IGST and
                        // IGSTAmount. In both cases SubTotal goes to the Local or Interstate
                        // amount.
                        Items.Add(new TaxWiseReport() { GST = (item.CGST + item.SGST), Local = item.SubTotal, LocalTax = item.CGSTAmount + item.SGSTAmount, LocalCess = item.CessAmount });
                    } else {
                        Items.Add(new TaxWiseReport() { GST = (item.IGST), Interstate = item.SubTotal, InterstateTax = item.IGSTAmount, InterstateCess = item.CessAmount });
                    }
                }
            }

            // GroupBy followed by First keeps one entry per distinct rate. Only its GST key is
            // used below; the amounts come from GetSub. The query is lazy and runs in the foreach
            // below, before Items is replaced for returns.
            IEnumerable<TaxWiseReport> FinalResult = Items.GroupBy(a => a.GST).Select(a => a.First());

            int i = 0;

            // The first eight variables hold the current rate's sums and are overwritten on each
            // row. The underscored ones accumulate across rows for the totals line.
            decimal TotalLocalPurchaseAmount = 0;
            decimal TotalLocalPurchaseTax = 0;
            decimal TotalLocalCess = 0;
            decimal FinalTotalLocalPurchase = 0;
            decimal FinalIGSTPurchaseAmount = 0;
            decimal FinalIGSTPurchaseTax = 0;
            decimal FinalIGSTCess = 0;
            decimal FinalIGSTTotalPurchase = 0;

            decimal TotalLocalPurchase_Amount = 0;
            decimal TotalLocalPurchase_Tax = 0;
            decimal TotalLocalPurchase_Cess = 0;
            decimal TotalLocalPurchase = 0;
            decimal TotalIGST_PurchaseAmount = 0;
            decimal TotalIGST_Cess = 0;
            decimal TotalIGST_Tax = 0;
            decimal TotalIGST = 0;

            // Rows appear in ascending rate order. For each rate, GetSub filters Items again, and
            // each Sum scans it once more. Example: a local 18% line with SubTotal 1,000 and tax
            // 180, plus an interstate 18% line with SubTotal 500 and tax 90, give one 18.00 row
            // with LPA 1,000.00, LPT 180.00, IPA 500.00 and IPT 90.00.
            foreach (var o in FinalResult.OrderBy(a => a.GST)) {
                string repeat = BaseRepeat;

                i += 1;

                var GetSub = Items.Where(a => a.GST == o.GST);

                repeat = repeat.Replace("{{SNO}}", i.ToString());
                repeat = repeat.Replace("{{GST}}", o.GST.ToString("N2"));
                TotalLocalPurchaseAmount = GetSub.Sum(a => a.Local);
                TotalLocalPurchaseTax = GetSub.Sum(a => a.LocalTax);
                TotalLocalCess = GetSub.Sum(a => a.LocalCess);
                // TotalLocal and TotalInterstate are read from the entries but never assigned in
                // this method, so {{TLP}} and {{TIP}} depend on how TaxWiseReport derives them.
                FinalTotalLocalPurchase = GetSub.Sum(a => a.TotalLocal);

                FinalIGSTPurchaseAmount = GetSub.Sum(a => a.Interstate);
                FinalIGSTPurchaseTax = GetSub.Sum(a => a.InterstateTax);
                FinalIGSTCess = GetSub.Sum(a => a.InterstateCess);
                FinalIGSTTotalPurchase = GetSub.Sum(a => a.TotalInterstate);

                repeat = repeat.Replace("{{LPA}}", ReportHelpers.ZeroHyphen(TotalLocalPurchaseAmount, "N2"));
                repeat = repeat.Replace("{{LPT}}", ReportHelpers.ZeroHyphen(TotalLocalPurchaseTax, "N2"));
                repeat = repeat.Replace("{{LCS}}", ReportHelpers.ZeroHyphen(TotalLocalCess, "N2"));
                repeat = repeat.Replace("{{TLP}}", ReportHelpers.ZeroHyphen(FinalTotalLocalPurchase, "N2"));
                repeat = repeat.Replace("{{IPA}}", ReportHelpers.ZeroHyphen(FinalIGSTPurchaseAmount, "N2"));
                repeat = repeat.Replace("{{IPT}}", ReportHelpers.ZeroHyphen(FinalIGSTPurchaseTax, "N2"));
                repeat = repeat.Replace("{{ICS}}", ReportHelpers.ZeroHyphen(FinalIGSTCess, "N2"));
                repeat = repeat.Replace("{{TIP}}", ReportHelpers.ZeroHyphen(FinalIGSTTotalPurchase, "N2"));

                TotalLocalPurchase_Amount += TotalLocalPurchaseAmount;
                TotalLocalPurchase_Tax += TotalLocalPurchaseTax;
                TotalLocalPurchase_Cess += TotalLocalCess;
                TotalLocalPurchase += FinalTotalLocalPurchase;
                TotalIGST_PurchaseAmount += FinalIGSTPurchaseAmount;
                TotalIGST_Cess += FinalIGSTCess;
                TotalIGST_Tax += FinalIGSTPurchaseTax;
                TotalIGST += FinalIGSTTotalPurchase;

                Reportable += repeat;
            }

            // The grand totals are the sums of the per-rate figures printed in the rows above.
            GetData = GetData.Replace("{{TLPA}}", ReportHelpers.ZeroHyphen(TotalLocalPurchase_Amount, "N2"));
            GetData = GetData.Replace("{{TLPT}}", ReportHelpers.ZeroHyphen(TotalLocalPurchase_Tax, "N2"));
            GetData = GetData.Replace("{{TLCS}}", ReportHelpers.ZeroHyphen(TotalLocalPurchase_Cess, "N2"));
            GetData = GetData.Replace("{{TTLP}}", ReportHelpers.ZeroHyphen(TotalLocalPurchase, "N2"));
            GetData = GetData.Replace("{{TIPA}}", ReportHelpers.ZeroHyphen(TotalIGST_PurchaseAmount, "N2"));
            GetData = GetData.Replace("{{TICS}}", ReportHelpers.ZeroHyphen(TotalIGST_Cess, "N2"));
            GetData = GetData.Replace("{{TIPT}}", ReportHelpers.ZeroHyphen(TotalIGST_Tax, "N2"));
            GetData = GetData.Replace("{{TTIP}}", ReportHelpers.ZeroHyphen(TotalIGST, "N2"));


            GetData = GetData.Replace("<BASEREPEAT>", Reportable);

            /* Sales Return */
            Reportable = "";
            // isLocal, Items and the per-row variables are reset so the return figures start
            // clean. The R-prefixed accumulators leave the sale totals untouched for the net
            // lines.
            isLocal = true;

            /* Sales Return Result */
            Items = new List<TaxWiseReport>();

            // Returns use the same interstate flag and rate keying, filtered by the return's own
            // InvoiceDate with inclusive bounds.
            IEnumerable<SalesReturn> SalesReturn = Database.GetList<SalesReturn>().Where(a => a.InvoiceDate >= from && a.InvoiceDate <= upto);

            IEnumerable<SaleReturnDetails> SalesReturnDetails = Database.GetList<SaleReturnDetails>();

            foreach (var sale in SalesReturn) {
                isLocal = sale.InterstateSale == 1 ? false : true;

                foreach (var item in SalesReturnDetails.Where(a => a.SalesReturnId == sale.Id)) {
                    if (isLocal) {
                        Items.Add(new TaxWiseReport() { GST = (item.CGST + item.SGST), Local = item.SubTotal, LocalTax = item.CGSTAmount + item.SGSTAmount, LocalCess = item.CessAmount });
                    } else {
                        Items.Add(new TaxWiseReport() { GST = (item.IGST), Interstate = item.SubTotal, InterstateTax = item.IGSTAmount, InterstateCess = item.CessAmount });
                    }
                }
            }

            // Regrouped over the new return list. The sale grouping was already enumerated in the
            // earlier loop.
            FinalResult = Items.GroupBy(a => a.GST).Select(a => a.First());

            i = 0;

            TotalLocalPurchaseAmount = 0;
            TotalLocalPurchaseTax = 0;
            TotalLocalCess = 0;
            FinalTotalLocalPurchase = 0;
            FinalIGSTPurchaseAmount = 0;
            FinalIGSTPurchaseTax = 0;
            FinalIGSTCess = 0;
            FinalIGSTTotalPurchase = 0;

            /* Sales Return Total */
            decimal RTotalLocalPurchase_Amount = 0;
            decimal RTotalLocalPurchase_Tax = 0;
            decimal RTotalLocalPurchase_Cess = 0;
            decimal RTotalLocalPurchase = 0;
            decimal RTotalIGST_PurchaseAmount = 0;
            decimal RTotalIGST_Cess = 0;
            decimal RTotalIGST_Tax = 0;
            decimal RTotalIGST = 0;

            // Return rows fill BaseRepeat2 with R-prefixed placeholders, and numbering restarts at
            // 1.
            foreach (var o in FinalResult.OrderBy(a => a.GST)) {
                string repeat = BaseRepeat2;

                i += 1;

                var GetSub = Items.Where(a => a.GST == o.GST);

                repeat = repeat.Replace("{{RSNO}}", i.ToString());
                repeat = repeat.Replace("{{RGST}}", o.GST.ToString("N2"));
                TotalLocalPurchaseAmount = GetSub.Sum(a => a.Local);
                TotalLocalPurchaseTax = GetSub.Sum(a => a.LocalTax);
                TotalLocalCess = GetSub.Sum(a => a.LocalCess);
                FinalTotalLocalPurchase = GetSub.Sum(a => a.TotalLocal);

                FinalIGSTPurchaseAmount = GetSub.Sum(a => a.Interstate);
                FinalIGSTPurchaseTax = GetSub.Sum(a => a.InterstateTax);
                FinalIGSTCess = GetSub.Sum(a => a.InterstateCess);
                FinalIGSTTotalPurchase = GetSub.Sum(a => a.TotalInterstate);

                repeat = repeat.Replace("{{RLPA}}", ReportHelpers.ZeroHyphen(TotalLocalPurchaseAmount, "N2"));
                repeat = repeat.Replace("{{RLPT}}", ReportHelpers.ZeroHyphen(TotalLocalPurchaseTax, "N2"));
                repeat = repeat.Replace("{{RLCS}}", ReportHelpers.ZeroHyphen(TotalLocalCess, "N2"));
                repeat = repeat.Replace("{{RTLP}}", ReportHelpers.ZeroHyphen(FinalTotalLocalPurchase, "N2"));
                repeat = repeat.Replace("{{RIPA}}", ReportHelpers.ZeroHyphen(FinalIGSTPurchaseAmount, "N2"));
                repeat = repeat.Replace("{{RIPT}}", ReportHelpers.ZeroHyphen(FinalIGSTPurchaseTax, "N2"));
                repeat = repeat.Replace("{{RICS}}", ReportHelpers.ZeroHyphen(FinalIGSTCess, "N2"));
                repeat = repeat.Replace("{{RTIP}}", ReportHelpers.ZeroHyphen(FinalIGSTTotalPurchase, "N2"));

                RTotalLocalPurchase_Amount += TotalLocalPurchaseAmount;
                RTotalLocalPurchase_Tax += TotalLocalPurchaseTax;
                RTotalLocalPurchase_Cess += TotalLocalCess;
                RTotalLocalPurchase += FinalTotalLocalPurchase;
                RTotalIGST_PurchaseAmount += FinalIGSTPurchaseAmount;
                RTotalIGST_Cess += FinalIGSTCess;
                RTotalIGST_Tax += FinalIGSTPurchaseTax;
                RTotalIGST += FinalIGSTTotalPurchase;

                Reportable += repeat;
            }

            // The return grand totals go to RT-prefixed placeholders, separate from the sale
            // totals.
            GetData = GetData.Replace("{{RTLPA}}", ReportHelpers.ZeroHyphen(RTotalLocalPurchase_Amount, "N2"));
            GetData = GetData.Replace("{{RTLPT}}", ReportHelpers.ZeroHyphen(RTotalLocalPurchase_Tax, "N2"));
            GetData = GetData.Replace("{{RTLCS}}", ReportHelpers.ZeroHyphen(RTotalLocalPurchase_Cess, "N2"));
            GetData = GetData.Replace("{{RTTLP}}", ReportHelpers.ZeroHyphen(RTotalLocalPurchase, "N2"));
            GetData = GetData.Replace("{{RTIPA}}", ReportHelpers.ZeroHyphen(RTotalIGST_PurchaseAmount, "N2"));
            GetData = GetData.Replace("{{RTICS}}", ReportHelpers.ZeroHyphen(RTotalIGST_Cess, "N2"));
            GetData = GetData.Replace("{{RTIPT}}", ReportHelpers.ZeroHyphen(RTotalIGST_Tax, "N2"));
            GetData = GetData.Replace("{{RTTIP}}", ReportHelpers.ZeroHyphen(RTotalIGST, "N2"));

            GetData = GetData.Replace("<BASEREPEAT2>", Reportable);

            /* Total*/
            GetData = GetData.Replace("{{NTLPA}}", ReportHelpers.ZeroHyphen(TotalLocalPurchase_Amount - RTotalLocalPurchase_Amount, "N2"));
            // Each net figure is the sale total minus the return total for the same column. A
            // column with no returns shows the sales total unchanged.
            GetData = GetData.Replace("{{NTLPT}}", ReportHelpers.ZeroHyphen(TotalLocalPurchase_Tax - RTotalLocalPurchase_Tax, "N2"));
            GetData = GetData.Replace("{{NTLCS}}", ReportHelpers.ZeroHyphen(TotalLocalPurchase_Cess - RTotalLocalPurchase_Cess, "N2"));
            GetData = GetData.Replace("{{NTTLP}}", ReportHelpers.ZeroHyphen(TotalLocalPurchase - RTotalLocalPurchase, "N2"));
            GetData = GetData.Replace("{{NTIPA}}", ReportHelpers.ZeroHyphen(TotalIGST_PurchaseAmount - RTotalIGST_PurchaseAmount, "N2"));
            GetData = GetData.Replace("{{NTICS}}", ReportHelpers.ZeroHyphen(TotalIGST_Cess - RTotalIGST_Cess, "N2"));
            GetData = GetData.Replace("{{NTIPT}}", ReportHelpers.ZeroHyphen(TotalIGST_Tax - RTotalIGST_Tax, "N2"));
            GetData = GetData.Replace("{{NTTIP}}", ReportHelpers.ZeroHyphen(TotalIGST - RTotalIGST, "N2"));

            return GetData;
        }
        #endregion

        #region PendingInvoices
        /// <summary>
        /// Lists sales in [from, upto] with PaymentMode &gt; 0 that receipts have not exactly
        /// settled, showing invoice value, amount received, balance and age in days. Receipts are
        /// matched per sale by customer ledger and reference number, and the receipts themselves
        /// have no date limit. This report has no return section.
        /// </summary>
        private string PendingInvoices(DateTime from, DateTime upto) {
            string w = Resources.sales4.ToString();

            string GetData = ReportHelpers.GetBase(w, "<repeat>", "</repeat>", "");

            string BaseRepeat = ReportHelpers.GetString(w, "<repeat>", "</repeat>");

            // The PROFILE row and its state must exist, as in the other builders.
            Profile company = Database.Result<Profile>(Database.Query("SELECT TOP 1 * FROM PROFILE")).FirstOrDefault();
            States state = States.GetData(Database.Select(new States { Id = company.StateId }).FirstOrDefault());

            GetData = GetData.Replace("{{PATH}}", ReportHelpers.GetPath());
            GetData = GetData.Replace("{{COMPANY}}", company.Name);
            GetData = GetData.Replace("{{ADDRESS}}", company.Address);
            GetData = GetData.Replace("{{CITY}}", company.City);
            GetData = GetData.Replace("{{PIN}}", company.Pincode);
            GetData = GetData.Replace("{{STATE}}", state.Name);
            GetData = GetData.Replace("{{PHONE}}", company.Phone);
            GetData = GetData.Replace("{{FAX}}", company.Fax);
            GetData = GetData.Replace("{{MOBILE}}", company.Mobile);
            GetData = GetData.Replace("{{EMAIL}}", company.Email);
            GetData = GetData.Replace("{{WEBSITE}}", company.Website);
            GetData = GetData.Replace("{{STATECODE}}", state.Code);
            GetData = GetData.Replace("{{GSTIN}}", company.GSTin);
            GetData = GetData.Replace("{{FROM}}", from.ToString("dd-MM-yyyy"));
            GetData = GetData.Replace("{{UPTO}}", upto.ToString("dd-MM-yyyy"));

            string Reportable = "";

            // Sales with PaymentMode 0 are left out; any positive mode is listed.
            var Records = Database.GetList<Sales>().Where(a => a.InvoiceDate >= from && a.InvoiceDate <= upto && a.PaymentMode > 0);

            // i counts only the rows actually listed, and the totals cover those rows alone.
            int i = 0;
            decimal TotalSaleAmount = 0;
            decimal TotalReceipt = 0;
            decimal TotalBalance = 0;

            // Only receipt transactions with a non-empty ReferenceNo are kept, which also keeps
            // the Trim call below from running on null.
            var AllReceiptEntries = Database.GetList<Transactions>().Where(a => a.Type == (int)Simplify.Core.TransactionType.Receipts && !string.IsNullOrEmpty(a.ReferenceNo));

            foreach (var sale in Records) {
                string repeat = BaseRepeat;

                i += 1;

                repeat = repeat.Replace("{{SNO}}", i.ToString());
                repeat = repeat.Replace("{{INO}}", sale.InvoiceNo.ToString());
                // The date links to a day-book range covering the whole invoice day, 00:00:00 to
                // 23:59:59, in yyyy-MM-dd form, while the visible text uses dd-MM-yyyy.
                string Link = "<a href='#DayBookReport?from=" + sale.InvoiceDate.ToString("yyyy-MM-dd 00:00:00") + "&upto=" + sale.InvoiceDate.ToString("yyyy-MM-dd 23:59:59") + "'>" + sale.InvoiceDate.ToString("dd-MM-yyyy") + "</a>";
                repeat = repeat.Replace("{{IDATE}}", Link);
                string Name = string.Format("<a href='#LedgerReport?id={0}&from={1}&upto={2}'>{3}</a>", sale.BilledTo.LedgerId, from, upto, sale.BilledTo.Name);
                repeat = repeat.Replace("{{NAME}}", Name);
                repeat = repeat.Replace("{{GST}}", sale.BilledTo.GSTin);
                // Both amounts are rounded to 2 places with banker's rounding before the
                // subtraction. A balance that differs only beyond the second decimal therefore
                // becomes exactly zero, and the row is skipped.
                decimal SaleAmount = Math.Round(sale.InvoiceValue, 2);
                decimal Receipt = 0;
                // A receipt counts toward this sale when it credits the customer's ledger and its
                // trimmed ReferenceNo equals the trimmed invoice number, and several matching
                // receipts add up. For example, receipts of 500.00 and 680.00 against an invoice
                // of 1,180.00 give a balance of 0.
                decimal ReceiptAmount = AllReceiptEntries.Where(a => a.Credit == sale.BilledTo.LedgerId && a.ReferenceNo.Trim() == sale.InvoiceNo.ToString().Trim()).Sum(a => a.Amount);
                // With no matching receipt, Receipt stays 0 and the full invoice value becomes the
                // balance.
                if (ReceiptAmount != 0) {
                    Receipt = Math.Round(ReceiptAmount, 2);
                }

                decimal Balance = SaleAmount - Receipt;

                // Days are whole days from the invoice date to upto, truncated; an invoice 5 days
                // and 23 hours before upto shows 5. Fully paid invoices are skipped, and i is
                // stepped back so the serial numbers have no gaps. An overpaid invoice, with a
                // negative balance, is still listed with 0 days.
                int d = 0;
                if (Balance > 0) {
                    d = (upto - sale.InvoiceDate).Days;
                } else if (Balance == 0) {
                    i -= 1;
                    continue;
                }

                repeat = repeat.Replace("{{IAMT}}", ReportHelpers.ZeroHyphen(SaleAmount, "N2"));
                repeat = repeat.Replace("{{RAMT}}", ReportHelpers.ZeroHyphen(Receipt, "N2"));
                repeat = repeat.Replace("{{BAMT}}", ReportHelpers.ZeroHyphen(Balance, "N2"));
                repeat = repeat.Replace("{{DAYS}}", ReportHelpers.ZeroHyphen(d, "N0"));

                // Totals include only the listed invoices, so a negative balance lowers
                // TotalBalance.
                TotalSaleAmount += SaleAmount;
                TotalReceipt += Receipt;
                TotalBalance += Balance;

                Reportable += repeat;
            }

            // The totals are filled before the rows are inserted, so these replacements never scan
            // row text.
            GetData = GetData.Replace("{{TIAMT}}", ReportHelpers.ZeroHyphen(TotalSaleAmount, "N2"));
            GetData = GetData.Replace("{{TRAMT}}", ReportHelpers.ZeroHyphen(TotalReceipt, "N2"));
            GetData = GetData.Replace("{{TBAMT}}", ReportHelpers.ZeroHyphen(TotalBalance, "N2"));

            GetData = GetData.Replace("<BASEREPEAT>", Reportable);

            return GetData;
        }
        #endregion
    }
}

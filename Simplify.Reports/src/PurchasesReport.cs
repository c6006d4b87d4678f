/*
 * Builds HTML purchase reports for a date range by filling template resources with company
 * details, per-row figures and totals. Prepare picks one of three builders by report type id.
 * Every builder follows the same order. It splits the template into a base page and two repeat
 * blocks, fills the header from the first profile row and its state, and renders purchase rows
 * into the first block. It then renders purchase-return rows into the second block and writes net
 * figures, which are purchase totals minus return totals. Each builder reads its own data from
 * Database, and no state is shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using Simplify.Core;
using Simplify.Core.DataHelpers;
using Simplify.Core.Models;

namespace Simplify.Reports
{
    /// <summary>
    /// Holds no fields, so each Prepare call rebuilds its report from the database and template
    /// alone.
    /// </summary>
    public class PurchasesReport
    {
        /// <summary>
        /// Returns the finished HTML for the requested layout. Any ReportTypeId other than 1, 2, 3,
        /// 55 or 66 falls through the switch and returns an empty string. The filterValue is only
        /// used by the product-wise layouts.
        /// </summary>
        public string Prepare(int ReportTypeId, DateTime from, DateTime upto, string filterValue = "")
        {
            string result = "";
            switch (ReportTypeId)
            {
                // Ids 1, 55 and 66 share one builder. The id is passed on so it can pick the
                // heading text and decide whether items are filtered by manufacturer, by category
                // or not at all.
                case 1: // Item-Wise 
                case 55: // Manufacturer-wise
                case 66: // Category-wise
                    result = ProductWisePurchases(from, upto, ReportTypeId, filterValue);
                    break;
                case 2: // Invoice-Wise
                    result = InvoiceWisePurchases(from, upto);
                    break;
                case 3: // Tax-Wise
                    result = TaxWisePurchases(from, upto);
                    break;
            }
            return result;
        }

        /// <summary>
        /// Lists each item's purchased and returned quantity, discount and amount between the two
        /// dates, optionally limited to one manufacturer or category, followed by net totals.
        /// </summary>
        private string ProductWisePurchases(DateTime from, DateTime upto, int ReportType, string filterValue)
        {
            string html = Resources.purchases1.ToString();
            // The base text has the two repeat blocks taken out. The later replacements of
            // <BASEREPEAT> and <BASEREPEAT2> expect the base to carry those markers where the
            // blocks were, so the second call's "2" suffix must match the marker used for the
            // return rows.
            string hr = ReportHelpers.GetBase(html, "<repeat>", "</repeat>");
            hr = ReportHelpers.GetBase(hr, "<repeat2>", "</repeat2>", "2");
            // The raw row templates are copied out of the original html, not out of hr, because hr
            // no longer contains the blocks after the GetBase calls.
            string repeat = ReportHelpers.GetString(html, "<repeat>", "</repeat>");
            string repeat2 = ReportHelpers.GetString(html, "<repeat2>", "</repeat2>");
            // Header
            Profile p = Database.Result<Profile>(Database.Query("SELECT TOP 1 * FROM PROFILE")).FirstOrDefault();
            // The state name and code for the header come from the states row whose Id equals the
            // profile's StateId.
            States s = States.GetData(Database.Select(new States { Id = p.StateId }).FirstOrDefault());

            hr = hr.Replace("{{PATH}}", ReportHelpers.GetPath());
            hr = hr.Replace("{{COMPANY}}", p.Name);
            hr = hr.Replace("{{ADDRESS}}", p.Address);
            hr = hr.Replace("{{CITY}}", p.City);
            hr = hr.Replace("{{PIN}}", p.Pincode);
            hr = hr.Replace("{{STATE}}", s.Name);
            hr = hr.Replace("{{PHONE}}", p.Phone);
            hr = hr.Replace("{{FAX}}", p.Fax);
            hr = hr.Replace("{{MOBILE}}", p.Mobile);
            hr = hr.Replace("{{EMAIL}}", p.Email);
            hr = hr.Replace("{{WEBSITE}}", p.Website);
            hr = hr.Replace("{{STATECODE}}", s.Code);
            hr = hr.Replace("{{GSTIN}}", p.GSTin);
            // Header dates use a fixed dd-MM-yyyy pattern, so 5 March 2024 prints as 05-03-2024
            // whatever the current culture is.
            hr = hr.Replace("{{FROM}}", from.ToString("dd-MM-yyyy"));
            hr = hr.Replace("{{UPTO}}", upto.ToString("dd-MM-yyyy"));

            // Id 55 gives "Manufacturer" and id 1 gives "Product". Any other id reaching this
            // builder, which through Prepare can only be 66, gives "Category".
            hr = hr.Replace("{{TYPE}}", ReportType == 55 ? "Manufacturer" : (ReportType == 1 ? "Product" : "Category" ) );
            // An empty filter adds nothing to the header. Otherwise the value is wrapped in an h1
            // as it stands.
            hr = hr.Replace("{{FILTERVALUE}}", filterValue != "" ? "<h1>" + filterValue + "</h1>" : "");
            // Primary Repeat
            
            string hrRepeat = "";
            // --- Purchases
            List<ProductPurchaseReport> Products = new List<ProductPurchaseReport>();
           
            // Both date bounds are inclusive and are compared as full DateTime values, so any
            // time-of-day part on either side affects which invoices are included.
            var purchases = Database.GetList<Purchases>().Where(a => a.InvoiceDate >= from && a.InvoiceDate <= upto );
            var purchaseDetails = Database.GetList<PurchaseDetails>();
            // Produces one entry per purchase line. Amount is quantity times rate minus the line
            // discount, so 3 units at 10.00 with 2.00 off gives 28.00.
            foreach (var purchase in purchases)
                foreach(var pd in purchaseDetails.Where(a => a.PurchaseId == purchase.Id ) )
                    Products.Add(new ProductPurchaseReport
                    {
                        Id = pd.ItemsId,
                        Quantity = pd.Quantity,
                        Discount = pd.Discount ,
                        Amount = pd.Quantity * pd.Rate - pd.Discount
                    });
            // For 55 and 66, Items is narrowed to the matching manufacturer or category. Products
            // itself is not filtered here. Lines whose item falls outside the filter simply never
            // get a Name, and they are removed further down.
            var Items = Database.GetList<Items>();
            if (ReportType == 55)
                Items = Items.Where(a => a.Manufacturer == filterValue);
            else if(ReportType == 66)
                Items = Items.Where(a => a.Category == filterValue);

            // Merges the lines into one entry per item Id, keeping the order in which each Id
            // first appears. For example, item 7 with lines (qty 2, disc 1, amt 19) and (qty 3,
            // disc 0, amt 30) becomes qty 5, disc 1, amt 49.
            var purchase2 = new List<ProductPurchaseReport>();
            foreach (var item in Products)
            {
                // An Id already in purchase2 is skipped, because its sums were computed over all
                // matching lines the first time it was seen.
                if(purchase2.FirstOrDefault(a => a.Id == item.Id) == null)
                {
                    purchase2.Add(new ProductPurchaseReport
                    {
                        Id = item.Id,
                        Quantity = Products.Where(a => a.Id == item.Id).Sum(a => a.Quantity),
                        Amount = Products.Where(a => a.Id == item.Id).Sum(a => a.Amount),
                        Discount = Products.Where(a => a.Id == item.Id).Sum(a => a.Discount),
                    });
                }
            }
            // Copies the HSN/SAC code, name and unit from the item record. Entries with no
            // matching item in the possibly filtered Items list keep a null Name.
            foreach (var item in purchase2)
            {
                var dd = Items.FirstOrDefault(a=>a.Id == item.Id);
                if (dd != null)
                {
                    item.HSNCode = dd.HSNSAC;
                    item.Name = dd.Name;
                    item.UoM = dd.Unit;
                }
            }
            int i = 0;
            decimal ttDisc = 0, ttLAmt = 0;
            // Removing entries with a null Name applies the manufacturer or category filter and
            // also drops lines whose item no longer exists. Serial numbers are assigned after this
            // step, so they stay consecutive.
            purchase2 = purchase2.Where(a => a.Name != null).ToList();
            // Each row gets a fresh copy of the row template, so placeholders replaced for one
            // item do not carry over to the next.
            foreach (var dd in purchase2) {
                string rep = repeat;
                i++;
                rep = rep.Replace("{{SNO}}", i.ToString());
                rep = rep.Replace("{{HSNSAC}}", dd.HSNCode);
                rep = rep.Replace("{{NAME}}", dd.Name);
                rep = rep.Replace("{{QTY}}", ReportHelpers.ZeroHyphen(dd.Quantity,"N2"));
                rep = rep.Replace("{{UOM}}", dd.UoM);
                // The per-line Rate is not carried into the merged entries by the code above, so
                // this placeholder receives whatever Rate the merged entry holds.
                rep = rep.Replace("{{RATE}}", ReportHelpers.ZeroHyphen(dd.Rate, "N2"));
                rep = rep.Replace("{{DISC}}", ReportHelpers.ZeroHyphen(dd.Discount, "N2"));
                rep = rep.Replace("{{AMT}}", ReportHelpers.ZeroHyphen(dd.Amount, "N2"));
                // The running totals add only the rows that survived the Name filter, so footer
                // totals match the rows shown.
                ttDisc += dd.Discount;
                ttLAmt += dd.Amount;
                hrRepeat += rep;
            }
            hr = hr.Replace("{{TDISC}}", ReportHelpers.ZeroHyphen(ttDisc, "N2"));
            hr = hr.Replace("{{TAMT}}", ReportHelpers.ZeroHyphen(ttLAmt, "N2"));
            // The joined rows are inserted only after the totals placeholders are replaced. Any
            // total-style placeholder text inside a row is therefore left as it is.
            hr = hr.Replace("<BASEREPEAT>", hrRepeat);


            // --- Purchases Return
            hrRepeat = "";
            // Returns go through the same merge, lookup and filter steps as purchases. They reuse
            // the already filtered Items list, so the same manufacturer or category limit applies
            // to both sections.
            Products = new List<ProductPurchaseReport>();

            // Return lines are matched to their header through PurchasesReturnId rather than
            // PurchaseId.
            var purchasesr = Database.GetList<PurchasesReturn>().Where(a => a.InvoiceDate >= from && a.InvoiceDate <= upto);
            var purchaseDetailsr = Database.GetList<PurchaseReturnDetails>();
            foreach (var purchase in purchasesr)
                foreach (var pd in purchaseDetailsr.Where(a => a.PurchasesReturnId == purchase.Id))
                    Products.Add(new ProductPurchaseReport
                    {
                        Id = pd.ItemsId,
                        Quantity = pd.Quantity,
                        Discount = pd.Discount,
                        Amount = pd.Quantity * pd.Rate - pd.Discount
                    });
            purchase2 = new List<ProductPurchaseReport>();
            foreach (var item in Products)
            {
                if (purchase2.FirstOrDefault(a => a.Id == item.Id) == null)
                {
                    purchase2.Add(new ProductPurchaseReport
                    {
                        Id = item.Id,
                        Quantity = Products.Where(a => a.Id == item.Id).Sum(a => a.Quantity),
                        Amount = Products.Where(a => a.Id == item.Id).Sum(a => a.Amount),
                        Discount = Products.Where(a => a.Id == item.Id).Sum(a => a.Discount)
                    });
                }
            }

            foreach (var item in purchase2)
            {
                var dd = Items.FirstOrDefault(a => a.Id == item.Id);
                if (dd != null)
                {
                    item.HSNCode = dd.HSNSAC;
                    item.Name = dd.Name;
                    item.UoM = dd.Unit;
                }
            }
            // Return rows use the R-prefixed placeholders and start their own numbering at 1.
            i = 0;
            decimal ttRDisc = 0, ttRAmt = 0;
            purchase2 = purchase2.Where(a => a.Name != null).ToList();
            foreach (var dd in purchase2)
            {
                string rep = repeat2;
                i++;
                rep = rep.Replace("{{RSNO}}", i.ToString());
                rep = rep.Replace("{{RHSNSAC}}", dd.HSNCode);
                rep = rep.Replace("{{RNAME}}", dd.Name);
                rep = rep.Replace("{{RQTY}}", ReportHelpers.ZeroHyphen(dd.Quantity, "N2"));
                rep = rep.Replace("{{RUOM}}", dd.UoM);
                rep = rep.Replace("{{RRATE}}", ReportHelpers.ZeroHyphen(dd.Rate, "N2"));
                rep = rep.Replace("{{RDISC}}", ReportHelpers.ZeroHyphen(dd.Discount, "N2"));
                rep = rep.Replace("{{RAMT}}", ReportHelpers.ZeroHyphen(dd.Amount, "N2"));
                ttRDisc += dd.Discount;
                ttRAmt += dd.Amount;
                hrRepeat += rep;
            }
            hr = hr.Replace("{{RTDISC}}", ReportHelpers.ZeroHyphen(ttRDisc, "N2"));
            hr = hr.Replace("{{RTAMT}}", ReportHelpers.ZeroHyphen(ttRAmt, "N2"));
            hr = hr.Replace("<BASEREPEAT2>", hrRepeat);


            // Net figures are purchases minus returns. With purchase total 1,000.00 and returns
            // 150.00, the net amount is 850.00. The result can be negative when returns exceed
            // purchases.
            hr = hr.Replace("{{NTDISC}}", ReportHelpers.ZeroHyphen(ttDisc - ttRDisc, "N2"));
            hr = hr.Replace("{{NTAMT}}", ReportHelpers.ZeroHyphen(ttLAmt - ttRAmt, "N2"));

            return hr;
        }
        /// <summary>
        /// Lists every purchase invoice and every purchase return in the date range, one row per
        /// document, with per-column totals and net totals.
        /// </summary>
        private string InvoiceWisePurchases(DateTime from, DateTime upto)
        {
            string html = Resources.purchases2.ToString();
            string hr = ReportHelpers.GetBase(html, "<repeat>", "</repeat>");
            hr = ReportHelpers.GetBase(hr, "<repeat2>", "</repeat2>", "2");
            string repeat = ReportHelpers.GetString(html, "<repeat>", "</repeat>");
            string repeat2 = ReportHelpers.GetString(html, "<repeat2>", "</repeat2>");
            // Header
            Profile p = Database.Result<Profile>(Database.Query("SELECT TOP 1 * FROM PROFILE")).FirstOrDefault();
            // Fills the same header placeholders, the same way, as the product-wise builder.
            States s = States.GetData(Database.Select(new States { Id = p.StateId }).FirstOrDefault());

            hr = hr.Replace("{{PATH}}", ReportHelpers.GetPath());
            hr = hr.Replace("{{COMPANY}}", p.Name);
            hr = hr.Replace("{{ADDRESS}}", p.Address);
            hr = hr.Replace("{{CITY}}", p.City);
            hr = hr.Replace("{{PIN}}", p.Pincode);
            hr = hr.Replace("{{STATE}}", s.Name);
            hr = hr.Replace("{{PHONE}}", p.Phone);
            hr = hr.Replace("{{FAX}}", p.Fax);
            hr = hr.Replace("{{MOBILE}}", p.Mobile);
            hr = hr.Replace("{{EMAIL}}", p.Email);
            hr = hr.Replace("{{WEBSITE}}", p.Website);
            hr = hr.Replace("{{STATECODE}}", s.Code);
            hr = hr.Replace("{{GSTIN}}", p.GSTin);
            hr = hr.Replace("{{FROM}}", from.ToString("dd-MM-yyyy"));
            hr = hr.Replace("{{UPTO}}", upto.ToString("dd-MM-yyyy"));

            // Primary Repeat
            string hrRepeat = "";
            // Rows appear in the order GetList returns them. There is no explicit sort here.
            var purchase = Database.GetList<Purchases>().Where(a => a.InvoiceDate >= from && a.InvoiceDate <= upto).ToList();
            int i = 0;
            decimal ttBAmt = 0, ttIAmt = 0, ttTAmt = 0, ttDAmt= 0, ttOAmt = 0;
            foreach (var p1 in purchase) {
                string rep = repeat;
                i++;
                rep = rep.Replace("{{SNO}}", i.ToString());
                // The invoice number is rendered as an in-page link that carries the purchase Id.
                string ink = string.Format("<a href='#GotoPurchases?id={0}'>{1}</a>", p1.Id, p1.InvoiceNo);
                rep = rep.Replace("{{INO}}", ink);
                rep = rep.Replace("{{SINO}}", p1.SupplierInvNo.ToString());
                rep = rep.Replace("{{SIDATE}}", p1.SupplierInvDate.ToString("dd-MM-yyyy") );
                rep = rep.Replace("{{IDATE}}", p1.InvoiceDate.ToString("dd-MM-yyyy"));
                // The party name links to its ledger report. The from and upto values are written
                // with DateTime's default formatting, not with the dd-MM-yyyy pattern used in the
                // header.
                string link = string.Format("<a href='#LedgerReport?id={0}&from={1}&upto={2}'>{3}</a>", p1.BilledTo.LedgerId , from, upto, p1.BilledTo.Name);
                rep = rep.Replace("{{NAME}}", link);
                rep = rep.Replace("{{GST}}", p1.BilledTo.GSTin);
                rep = rep.Replace("{{BAMT}}", ReportHelpers.ZeroHyphen(p1.BasicAmount, "N2"));
                rep = rep.Replace("{{TAMT}}", ReportHelpers.ZeroHyphen(p1.InvoiceTaxes, "N2"));
                rep = rep.Replace("{{DAMT}}", ReportHelpers.ZeroHyphen(p1.InvoiceDiscount, "N2"));
                rep = rep.Replace("{{OAMT}}", ReportHelpers.ZeroHyphen(p1.InvoiceCharges, "N2"));
                rep = rep.Replace("{{IAMT}}", ReportHelpers.ZeroHyphen(p1.InvoiceValue, "N2"));
                // ttIAmt collects taxes and ttTAmt collects invoice values. They therefore fill
                // {{TTAMT}} and {{TIAMT}} respectively, so the variable names and the placeholder
                // letters do not line up.
                ttBAmt += p1.BasicAmount;
                ttIAmt += p1.InvoiceTaxes;
                ttDAmt += p1.InvoiceDiscount;
                ttOAmt += p1.InvoiceCharges;
                ttTAmt += p1.InvoiceValue;
                hrRepeat += rep;
            }
            hr = hr.Replace("{{TBAMT}}", ReportHelpers.ZeroHyphen(ttBAmt, "N2"));
            hr = hr.Replace("{{TTAMT}}", ReportHelpers.ZeroHyphen(ttIAmt, "N2"));
            hr = hr.Replace("{{TDAMT}}", ReportHelpers.ZeroHyphen(ttDAmt, "N2"));
            hr = hr.Replace("{{TOAMT}}", ReportHelpers.ZeroHyphen(ttOAmt, "N2"));
            hr = hr.Replace("{{TIAMT}}", ReportHelpers.ZeroHyphen(ttTAmt, "N2"));
            // Rows are inserted after the totals are written, as in the product-wise builder.
            hr = hr.Replace("<BASEREPEAT>", hrRepeat);

            // Return
            hrRepeat = "";
            i = 0;
            decimal ttRBAmt = 0, ttRIAmt = 0, ttRTAmt = 0, ttRDAmt = 0, ttROAmt = 0;
            // Return documents are filtered by their own InvoiceDate using the same inclusive
            // bounds.
            var prs = Database.GetList<PurchasesReturn>().Where(a => a.InvoiceDate >= from && a.InvoiceDate <= upto).ToList();
            foreach (var p1 in prs)
            {
                string rep = repeat2;
                i++;
                rep = rep.Replace("{{RSNO}}", i.ToString());
                string ink = string.Format("<a href='#GotoPurchasesReturn?id={0}'>{1}</a>", p1.Id, p1.InvoiceNo);
                rep = rep.Replace("{{RINO}}", ink);
                // For a return, the columns used for the supplier invoice on purchases hold the
                // original invoice number and date instead.
                rep = rep.Replace("{{RSINO}}", p1.OriginalInvNo.ToString());
                rep = rep.Replace("{{RSIDATE}}", p1.OriginalInvDate.ToString("dd-MM-yyyy"));
                rep = rep.Replace("{{RIDATE}}", p1.InvoiceDate.ToString("dd-MM-yyyy"));
                string link = string.Format("<a href='#LedgerReport?id={0}&from={1}&upto={2}'>{3}</a>", p1.BilledTo.LedgerId , from, upto, p1.BilledTo.Name);
                rep = rep.Replace("{{RNAME}}", link);
                rep = rep.Replace("{{RGST}}", p1.BilledTo.GSTin);
                rep = rep.Replace("{{RBAMT}}", ReportHelpers.ZeroHyphen(p1.BasicAmount, "N2"));
                rep = rep.Replace("{{RTAMT}}", ReportHelpers.ZeroHyphen(p1.InvoiceTaxes, "N2"));
                rep = rep.Replace("{{RDAMT}}", ReportHelpers.ZeroHyphen(p1.InvoiceDiscount, "N2"));
                rep = rep.Replace("{{ROAMT}}", ReportHelpers.ZeroHyphen(p1.InvoiceCharges, "N2"));
                rep = rep.Replace("{{RIAMT}}", ReportHelpers.ZeroHyphen(p1.InvoiceValue, "N2"));
                ttRBAmt += p1.BasicAmount;
                ttRIAmt += p1.InvoiceTaxes;
                ttRDAmt += p1.InvoiceDiscount;
                ttROAmt += p1.InvoiceCharges;
                ttRTAmt += p1.InvoiceValue;
                hrRepeat += rep;
            }
            hr = hr.Replace("{{RTBAMT}}", ReportHelpers.ZeroHyphen(ttRBAmt, "N2"));
            hr = hr.Replace("{{RTTAMT}}", ReportHelpers.ZeroHyphen(ttRIAmt, "N2"));
            hr = hr.Replace("{{RTDAMT}}", ReportHelpers.ZeroHyphen(ttRDAmt, "N2"));
            hr = hr.Replace("{{RTOAMT}}", ReportHelpers.ZeroHyphen(ttROAmt, "N2"));
            hr = hr.Replace("{{RTIAMT}}", ReportHelpers.ZeroHyphen(ttRTAmt, "N2"));
            hr = hr.Replace("<BASEREPEAT2>", hrRepeat);


            // Each net column is the purchase total minus the matching return total, column by
            // column.
            hr = hr.Replace("{{NTBAMT}}", ReportHelpers.ZeroHyphen(ttBAmt - ttRBAmt, "N2"));
            hr = hr.Replace("{{NTTAMT}}", ReportHelpers.ZeroHyphen(ttIAmt - ttRIAmt, "N2"));
            hr = hr.Replace("{{NTDAMT}}", ReportHelpers.ZeroHyphen(ttDAmt - ttRDAmt, "N2"));
            hr = hr.Replace("{{NTOAMT}}", ReportHelpers.ZeroHyphen(ttOAmt - ttROAmt, "N2"));
            hr = hr.Replace("{{NTIAMT}}", ReportHelpers.ZeroHyphen(ttTAmt - ttRTAmt, "N2"));

            return hr;
        }
        /// <summary>
        /// Summarises taxable value, tax, cess and totals per GST rate, split into local and
        /// interstate columns, for purchases and then for returns, followed by net totals.
        /// </summary>
        private string TaxWisePurchases(DateTime from, DateTime upto)
        {
            string html = Resources.purchases3.ToString();
            string hr = ReportHelpers.GetBase(html, "<repeat>", "</repeat>");
            hr = ReportHelpers.GetBase(hr, "<repeat2>", "</repeat2>", "2");
            string repeat = ReportHelpers.GetString(html, "<repeat>", "</repeat>");
            string repeat2 = ReportHelpers.GetString(html, "<repeat2>", "</repeat2>");
            // Header
            Profile p = Database.Result<Profile>(Database.Query("SELECT TOP 1 * FROM PROFILE")).FirstOrDefault();
            States s = States.GetData(Database.Select(new States { Id = p.StateId }).FirstOrDefault());

            hr = hr.Replace("{{PATH}}", ReportHelpers.GetPath());
            hr = hr.Replace("{{COMPANY}}", p.Name);
            hr = hr.Replace("{{ADDRESS}}", p.Address);
            hr = hr.Replace("{{CITY}}", p.City);
            hr = hr.Replace("{{PIN}}", p.Pincode);
            hr = hr.Replace("{{STATE}}", s.Name);
            hr = hr.Replace("{{PHONE}}", p.Phone);
            hr = hr.Replace("{{FAX}}", p.Fax);
            hr = hr.Replace("{{MOBILE}}", p.Mobile);
            hr = hr.Replace("{{EMAIL}}", p.Email);
            hr = hr.Replace("{{WEBSITE}}", p.Website);
            hr = hr.Replace("{{STATECODE}}", s.Code);
            hr = hr.Replace("{{GSTIN}}", p.GSTin);
            hr = hr.Replace("{{FROM}}", from.ToString("dd-MM-yyyy"));
            hr = hr.Replace("{{UPTO}}", upto.ToString("dd-MM-yyyy"));

            // Primary Repeat
            string hrRepeat = "";
            // Holds one entry per purchase line. An entry fills either the local fields or the
            // interstate fields, never both.
            List<TaxWiseReport> taxWise = new List<TaxWiseReport>();

            var purchases = Database.GetList<Purchases>().Where(a => a.InvoiceDate >= from && a.InvoiceDate <= upto);
            var purchaseDetails = Database.GetList<PurchaseDetails>();
            bool isLocal = true;
            foreach (var purchase in purchases)
            {
                // Only InterstateSale equal to 1 counts as interstate. Any other value, including
                // 0, is treated as local.
                isLocal = purchase.InterstateSale == 1 ? false : true;
                foreach (var pd in purchaseDetails.Where(a => a.PurchaseId == purchase.Id))
                {
                    // The local rate is CGST plus SGST, so 9 + 9 gives 18. Local and interstate
                    // lines at 18 therefore fall into the same rate row, each feeding its own
                    // columns.
                    if(isLocal)
                        taxWise.Add(new TaxWiseReport
                        {
                            GST = pd.CGST + pd.SGST,
                            Local = pd.SubTotal,
                            LocalTax = pd.CGSTAmount + pd.SGSTAmount,
                            LocalCess = pd.CessAmount
                        });
                    else
                        taxWise.Add(new TaxWiseReport
                        {
                            GST = pd.IGST,
                            Interstate = pd.SubTotal,
                            InterstateTax = pd.IGSTAmount,
                            InterstateCess = pd.CessAmount
                        });
                }
            }

            // Grouping and taking the first entry only yields one representative per distinct
            // rate. The figures for each row are re-summed from taxWise below, not taken from that
            // entry.
            var t = taxWise.GroupBy(a => a.GST).Select(a => a.First());
            var n = 0;
            decimal Ltotal = 0, LTtotal = 0, TLP = 0, LCStotal = 0;
            decimal LLP = 0, LLT = 0, LLC = 0, LTP = 0, ILT = 0, ILP = 0, ILC = 0, ITP = 0;
            decimal Itotal = 0, ITtotal = 0, TIP = 0, ICStotal = 0;
            // Rows are ordered by ascending rate, so 5, 12 and 18 appear in that order whatever
            // order the invoices came in.
            foreach (var o in t.OrderBy(a => a.GST))
            {
                var rep = repeat;
                n++;                
                // Collects every line at this rate, whether local or interstate. Unset fields in
                // those entries add nothing to the other side's sums.
                var t1 = taxWise.Where(a => a.GST == o.GST);
                rep = rep.Replace("{{SNO}}", n.ToString());
                rep = rep.Replace("{{GST}}", o.GST.ToString("N2"));
                LLP = t1.Sum(a => a.Local);
                LLT = t1.Sum(a => a.LocalTax);
                LLC = t1.Sum(a => a.LocalCess);
                // TotalLocal and TotalInterstate are read from the report model as it computes
                // them. No value is assigned to them in this builder.
                LTP = t1.Sum(a => a.TotalLocal);
                ILP = t1.Sum(a => a.Interstate);
                ILT = t1.Sum(a => a.InterstateTax);
                ILC = t1.Sum(a => a.InterstateCess);
                ITP = t1.Sum(a => a.TotalInterstate);
                rep = rep.Replace("{{LPA}}", ReportHelpers.ZeroHyphen(LLP, "N2"));
                rep = rep.Replace("{{LPT}}", ReportHelpers.ZeroHyphen(LLT, "N2"));
                rep = rep.Replace("{{LCS}}", ReportHelpers.ZeroHyphen(LLC, "N2"));
                rep = rep.Replace("{{TLP}}", ReportHelpers.ZeroHyphen(LTP, "N2"));
                rep = rep.Replace("{{IPA}}", ReportHelpers.ZeroHyphen(ILP, "N2"));
                rep = rep.Replace("{{IPT}}", ReportHelpers.ZeroHyphen(ILT, "N2"));
                rep = rep.Replace("{{ICS}}", ReportHelpers.ZeroHyphen(ILC, "N2"));
                rep = rep.Replace("{{TIP}}", ReportHelpers.ZeroHyphen(ITP, "N2"));
                
                // The per-rate sums are added into the grand totals used in the footer and in the
                // net calculation.
                Ltotal += LLP;
                LTtotal += LLT;
                LCStotal += LLC;
                TLP += LTP;
                
                Itotal += ILP;
                ITtotal += ILT;
                ICStotal += ILC;
                TIP += ITP;

                hrRepeat += rep;
            }
            hr = hr.Replace("{{TLPA}}", ReportHelpers.ZeroHyphen(Ltotal, "N2"));
            hr = hr.Replace("{{TLPT}}", ReportHelpers.ZeroHyphen(LTtotal, "N2"));
            hr = hr.Replace("{{TLCS}}", ReportHelpers.ZeroHyphen(LCStotal, "N2"));
            hr = hr.Replace("{{TTLP}}", ReportHelpers.ZeroHyphen(TLP, "N2"));
            hr = hr.Replace("{{TIPA}}", ReportHelpers.ZeroHyphen(Itotal, "N2"));
            hr = hr.Replace("{{TICS}}", ReportHelpers.ZeroHyphen(ICStotal, "N2"));
            hr = hr.Replace("{{TIPT}}", ReportHelpers.ZeroHyphen(ITtotal, "N2"));
            hr = hr.Replace("{{TTIP}}", ReportHelpers.ZeroHyphen(TIP, "N2"));
            // The rate rows are inserted after the footer totals have been written.
            hr = hr.Replace("<BASEREPEAT>", hrRepeat);

            // Return
            hrRepeat = "";
            // Returns are processed exactly like purchases, with their lines matched through
            // PurchasesReturnId.
            taxWise = new List<TaxWiseReport>();

            var pr = Database.GetList<PurchasesReturn>().Where(a => a.InvoiceDate >= from && a.InvoiceDate <= upto);
            var prDetails = Database.GetList<PurchaseReturnDetails>();
            isLocal = true;
            foreach (var purchase in pr)
            {
                isLocal = purchase.InterstateSale == 1 ? false : true;
                foreach (var pd in prDetails.Where(a => a.PurchasesReturnId == purchase.Id))
                {
                    if (isLocal)
                        taxWise.Add(new TaxWiseReport
                        {
                            GST = pd.CGST + pd.SGST,
                            Local = pd.SubTotal,
                            LocalTax = pd.CGSTAmount + pd.SGSTAmount,
                            LocalCess = pd.CessAmount
                        });
                    else
                        taxWise.Add(new TaxWiseReport
                        {
                            GST = pd.IGST,
                            Interstate = pd.SubTotal,
                            InterstateTax = pd.IGSTAmount,
                            InterstateCess = pd.CessAmount
                        });
                }
            }

            // Return rates are grouped independently. A rate that appears only among returns gets
            // a row in the return section alone.
            var tt = taxWise.GroupBy(a => a.GST).Select(a => a.First());
            n = 0;
            decimal rLtotal = 0, rLTtotal = 0, rTLP = 0, rLCStotal = 0;
            decimal rLLP = 0, rLLT = 0, rLLC = 0, rLTP = 0, rILT = 0, rILP = 0, rILC = 0, rITP = 0;
            decimal rItotal = 0, rITtotal = 0, rTIP = 0, rICStotal = 0;
            foreach (var o in tt.OrderBy(a => a.GST))
            {
                var rep = repeat2;
                n++;
                var t1 = taxWise.Where(a => a.GST == o.GST);
                rep = rep.Replace("{{RSNO}}", n.ToString());
                rep = rep.Replace("{{RGST}}", o.GST.ToString("N2"));
                rLLP = t1.Sum(a => a.Local);
                rLLT = t1.Sum(a => a.LocalTax);
                rLLC = t1.Sum(a => a.LocalCess);
                rLTP = t1.Sum(a => a.TotalLocal);
                rILP = t1.Sum(a => a.Interstate);
                rILT = t1.Sum(a => a.InterstateTax);
                rILC = t1.Sum(a => a.InterstateCess);
                rITP = t1.Sum(a => a.TotalInterstate);
                rep = rep.Replace("{{RLPA}}", ReportHelpers.ZeroHyphen(rLLP, "N2"));
                rep = rep.Replace("{{RLPT}}", ReportHelpers.ZeroHyphen(rLLT, "N2"));
                rep = rep.Replace("{{RLCS}}", ReportHelpers.ZeroHyphen(rLLC, "N2"));
                rep = rep.Replace("{{RTLP}}", ReportHelpers.ZeroHyphen(rLTP, "N2"));
                rep = rep.Replace("{{RIPA}}", ReportHelpers.ZeroHyphen(rILP, "N2"));
                rep = rep.Replace("{{RIPT}}", ReportHelpers.ZeroHyphen(rILT, "N2"));
                rep = rep.Replace("{{RICS}}", ReportHelpers.ZeroHyphen(rILC, "N2"));
                rep = rep.Replace("{{RTIP}}", ReportHelpers.ZeroHyphen(rITP, "N2"));

                rLtotal += rLLP;
                rLTtotal += rLLT;
                rLCStotal += rLLC;
                rTLP += rLTP;

                rItotal += rILP;
                rITtotal += rILT;
                rICStotal += rILC;
                rTIP += rITP;

                hrRepeat += rep;
            }
            hr = hr.Replace("{{RTLPA}}", ReportHelpers.ZeroHyphen(rLtotal, "N2"));
            hr = hr.Replace("{{RTLPT}}", ReportHelpers.ZeroHyphen(rLTtotal, "N2"));
            hr = hr.Replace("{{RTLCS}}", ReportHelpers.ZeroHyphen(rLCStotal, "N2"));
            hr = hr.Replace("{{RTTLP}}", ReportHelpers.ZeroHyphen(rTLP, "N2"));
            hr = hr.Replace("{{RTIPA}}", ReportHelpers.ZeroHyphen(rItotal, "N2"));
            hr = hr.Replace("{{RTICS}}", ReportHelpers.ZeroHyphen(rICStotal, "N2"));
            hr = hr.Replace("{{RTIPT}}", ReportHelpers.ZeroHyphen(rITtotal, "N2"));
            hr = hr.Replace("{{RTTIP}}", ReportHelpers.ZeroHyphen(rTIP, "N2"));
            hr = hr.Replace("<BASEREPEAT2>", hrRepeat);


            // Net figures subtract return totals from purchase totals for each column. For
            // example, local taxable 10,000.00 with returns of 500.00 gives 9,500.00.
            hr = hr.Replace("{{NTLPA}}", ReportHelpers.ZeroHyphen(Ltotal - rLtotal, "N2"));
            hr = hr.Replace("{{NTLPT}}", ReportHelpers.ZeroHyphen(LTtotal - rLTtotal, "N2"));
            hr = hr.Replace("{{NTLCS}}", ReportHelpers.ZeroHyphen(LCStotal - rLCStotal, "N2"));
            hr = hr.Replace("{{NTTLP}}", ReportHelpers.ZeroHyphen(TLP - rTLP, "N2"));
            hr = hr.Replace("{{NTIPA}}", ReportHelpers.ZeroHyphen(Itotal - rItotal, "N2"));
            hr = hr.Replace("{{NTICS}}", ReportHelpers.ZeroHyphen(ICStotal - rICStotal, "N2"));
            hr = hr.Replace("{{NTIPT}}", ReportHelpers.ZeroHyphen(ITtotal - rITtotal, "N2"));
            hr = hr.Replace("{{NTTIP}}", ReportHelpers.ZeroHyphen(TIP - rTIP, "N2"));

            return hr;
        }
    }
}

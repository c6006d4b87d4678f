/*
 * Builds the HTML text of a GST invoice for a sale, a sales return or a purchases return by
 * loading an HTML template and filling its {{NAME}} placeholders through plain string replacement.
 * Each public method finds its header row by id, picks a local or interstate template through
 * LoadInvoiceTemplate, appends the detail lines to that row, then reads the company profile and
 * its state, the bank row with AccountId 0 and the party states. Header fields and totals are
 * substituted first. The template is then split into a product fragment, a tax-split fragment and
 * a base carrying markers, and each detail line fills one product row while lines grouped by
 * integrated rate fill the tax-split rows. A missing header row or template gives an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Simplify.Core.DataHelpers;
using Simplify.Core.Models;

namespace Simplify.Reports
{
    /// <summary>
    /// Holds no state: every call reads what it needs from the database and the template source
    /// afresh and returns the finished text.
    /// </summary>
    public static class PrintInvoices
    {
        /// <summary>
        /// Returns the filled sales invoice for this id, or an empty string when no sales row has
        /// that Id or no template can be loaded.
        /// </summary>
        public static string SelectedSalesInvoice(int SalesId)
        {
            // The whole Sales list is fetched and filtered in memory; FirstOrDefault gives null
            // when no Id matches, which the next check turns into an empty result.
            var salesRow = Database.GetList<Sales>().Where(a => a.Id == SalesId).FirstOrDefault();
            if (null == salesRow)
                return "";

            // Only InterstateSale equal to 1 selects the interstate template, so 0 and any other
            // value fall back to local; for example 1 leads LoadInvoiceTemplate to look for
            // invoice-gst-other.html.
            string type = "local";
            if (salesRow.InterstateSale == 1)
                type = "other";
            
            var template = LoadInvoiceTemplate(type);
            // An empty template means neither a Formats file nor a built-in resource matched the
            // name, so no database reads follow.
            if (template == "")
                return "";

            string detailsSql = $"SELECT * FROM SaleDetails WHERE SalesId={salesRow.Id}";
            // Detail lines are appended to salesRow.Item here, before any replacement, because the
            // product loop further down walks that collection to build rows and tax splits.
            foreach (var query in Database.Query(detailsSql))
            {
                salesRow.Item.Add(SaleDetails.GetData(query));
            }

            // Only the first PROFILE row is used, and one must exist, because its StateId is read
            // on the next line without a null check.
            var profileData = Database.Result<Profile>(Database.Query("SELECT TOP 1 * FROM PROFILE")).FirstOrDefault();
            var profileState = States.GetData(Database.Select(new States { Id = profileData.StateId }).FirstOrDefault());
            // Bank placeholders come from the BankDetails row whose AccountId is 0; if several
            // rows match, the first one returned is used.
            var bankDetails = BankDetails.GetData(Database.Query("SELECT * FROM BankDetails WHERE AccountId=0").FirstOrDefault());

            // The place of supply is the shipping party's state unless ShippedId is 0, in which
            // case the billing party's state is used; for example ShippedId 0 with a billing party
            // in state 7 makes both billState and shipState look up state 7.
            var supplyStateId = salesRow.ShippedTo.StateId;
            if (salesRow.ShippedId == 0) supplyStateId = salesRow.BilledTo.StateId;

            var billState = States.GetData(Database.Select(new States { Id = salesRow.BilledTo.StateId }).FirstOrDefault());
            var shipState = States.GetData(Database.Select(new States { Id = supplyStateId }).FirstOrDefault());

            // String.Replace swaps every occurrence, and a null value removes the placeholder
            // rather than failing. The closing braces keep names apart, so {{PIN}} is not found
            // inside {{BPIN}} and {{STATE}} is not found inside {{STATECODE}}, which is why these
            // lines can run in any order.
            template = template.Replace("{{PATH}}", ReportHelpers.GetPath());
            template = template.Replace("{{COMPANY}}", profileData.Name);
            template = template.Replace("{{ADDRESS}}", profileData.Address);
            template = template.Replace("{{CITY}}", profileData.City);
            template = template.Replace("{{PIN}}", profileData.Pincode);
            // The company's state name and code come from the States row looked up by the
            // profile's StateId, not from the profile itself.
            template = template.Replace("{{STATE}}", profileState.Name);
            template = template.Replace("{{PHONE}}", profileData.Phone);
            template = template.Replace("{{FAX}}", profileData.Fax);
            template = template.Replace("{{MOBILE}}", profileData.Mobile);
            template = template.Replace("{{EMAIL}}", profileData.Email);
            template = template.Replace("{{WEBSITE}}", profileData.Website);
            template = template.Replace("{{STATECODE}}", profileState.Code);
            template = template.Replace("{{GSTIN}}", profileData.GSTin);

            /****************************** Bank Details ******************/
            template = template.Replace("{{BANK}}", bankDetails.BankName);
            // These five bank placeholders are filled from the same single row, so every invoice
            // shows the same account whatever the party.
            template = template.Replace("{{BRANCH}}", bankDetails.Branch);
            template = template.Replace("{{ANO}}", bankDetails.AccountNo);
            template = template.Replace("{{ATYPE}}", bankDetails.AccountType);
            template = template.Replace("{{IFSC}}", bankDetails.IFSCCode);

            // PAYBY is filled only for PaymentMode 1; every other mode blanks it. The date prints
            // as two-digit day, two-digit month and four-digit year joined by hyphens.
            template = template.Replace("{{PAYBY}}", salesRow.PaymentMode == 1 ? salesRow.PayByDate.ToString("dd-MM-yyyy") : "");
            // Mode 0 prints CASH, 1 prints CREDIT, and any other value, including ones outside 0
            // to 2, prints BANK.
            template = template.Replace("{{BILLTYPE}}", salesRow.PaymentMode == 0 ? "CASH" : salesRow.PaymentMode == 1 ? "CREDIT" : "BANK");
            // ReverseCharge 0 prints No; any non-zero value prints Yes.
            template = template.Replace("{{TRC}}", salesRow.ReverseCharge == 0 ? "No" : "Yes");

            /**************************** Invoice details *****************/
            template = template.Replace("{{INVNO}}", salesRow.InvoiceNo.ToString());
            // INVDATE and INVDATETIME both come from InvoiceDate; the second adds a 12-hour time
            // with an AM/PM designator whose text follows the current culture.
            template = template.Replace("{{INVDATE}}", salesRow.InvoiceDate.ToString("dd-MM-yyyy"));
            template = template.Replace("{{INVDATETIME}}", salesRow.InvoiceDate.ToString("dd-MM-yyyy h:mm tt"));
            // A null PONo simply removes the placeholder, so invoices without a purchase order
            // show nothing there.
            template = template.Replace("{{PONO}}", salesRow.PONo);
            // SUPPLYDT uses SuppliedOn with the same 12-hour date and time pattern as INVDATETIME.
            template = template.Replace("{{SUPPLYDT}}", salesRow.SuppliedOn.ToString("dd-MM-yyyy h:mm tt"));

            template = template.Replace("{{MOT}}", salesRow.TransportMode);
            template = template.Replace("{{VNO}}", salesRow.VehicleNo);

            // SUPPLYPC joins the supply state's name and code, so a state named North with code 27
            // prints North (27).
            template = template.Replace("{{SUPPLYPC}}", shipState.Name + " (" + shipState.Code + ")");

            /**************************** Billing Details *****************/
            template = template.Replace("{{BCOMPANY}}", salesRow.BilledTo.Name);
            // Billing party text fields come straight from BilledTo, while its state name and code
            // come from billState, looked up by BilledTo.StateId.
            template = template.Replace("{{BADDRESS}}", salesRow.BilledTo.Address);
            template = template.Replace("{{BCITY}}", salesRow.BilledTo.City);
            template = template.Replace("{{BPIN}}", salesRow.BilledTo.Pincode);
            template = template.Replace("{{BSTATE}}", billState.Name);
            template = template.Replace("{{BPHONE}}", salesRow.BilledTo.Phone);
            template = template.Replace("{{BFAX}}", salesRow.BilledTo.Fax);
            template = template.Replace("{{BMOBILE}}", salesRow.BilledTo.Mobile);
            template = template.Replace("{{BSCODE}}", billState.Code);
            template = template.Replace("{{BGST}}", salesRow.BilledTo.GSTin);

            /**************************** Shipping Details ***************/
            if (salesRow.BillId == salesRow.ShippedId || salesRow.ShippedId == 0)
            {
                // When the shipping party is the billing party, or none is set because ShippedId
                // is 0, the shipping block repeats the billing party's fields; the state still
                // comes from shipState, which equals the billing state when ShippedId is 0.
                template = template.Replace("{{SCOMPANY}}", salesRow.BilledTo.Name);
                template = template.Replace("{{SADDRESS}}", salesRow.BilledTo.Address);
                template = template.Replace("{{SCITY}}", salesRow.BilledTo.City);
                template = template.Replace("{{SPIN}}", salesRow.BilledTo.Pincode);
                // When BillId equals a non-zero ShippedId, shipState was looked up from
                // ShippedTo.StateId, so the state shown here follows the shipping record.
                template = template.Replace("{{SSTATE}}", shipState.Name);
                template = template.Replace("{{SPHONE}}", salesRow.BilledTo.Phone);
                template = template.Replace("{{SFAX}}", salesRow.BilledTo.Fax);
                template = template.Replace("{{SMOBILE}}", salesRow.BilledTo.Mobile);
                template = template.Replace("{{SSCODE}}", shipState.Code);
                template = template.Replace("{{SGST}}", salesRow.BilledTo.GSTin);
            }
            else
            {
                // Otherwise the shipping party's own fields fill the block, with state name and
                // code from shipState, which came from ShippedTo.StateId.
                template = template.Replace("{{SCOMPANY}}", salesRow.ShippedTo.Name);
                template = template.Replace("{{SADDRESS}}", salesRow.ShippedTo.Address);
                template = template.Replace("{{SCITY}}", salesRow.ShippedTo.City);
                template = template.Replace("{{SPIN}}", salesRow.ShippedTo.Pincode);
                template = template.Replace("{{SSTATE}}", shipState.Name);
                template = template.Replace("{{SPHONE}}", salesRow.ShippedTo.Phone);
                template = template.Replace("{{SFAX}}", salesRow.ShippedTo.Fax);
                template = template.Replace("{{SMOBILE}}", salesRow.ShippedTo.Mobile);
                template = template.Replace("{{SSCODE}}", shipState.Code);
                template = template.Replace("{{SGST}}", salesRow.ShippedTo.GSTin);
            }

            /************************ Calculations ***********************/
            template = template.Replace("{{TQTY}}", ReportHelpers.ZeroHyphenAmount(salesRow.TotalQuantity));
            // Header amounts are read as stored on the row; only PTV, ITAX, IST and ITOTAL below
            // are derived here.
            template = template.Replace("{{PBV}}", ReportHelpers.ZeroHyphenAmount(salesRow.BasicAmount));
            template = template.Replace("{{PDISC}}", ReportHelpers.ZeroHyphenAmount(salesRow.InvoiceDiscount));
            // PTV is derived rather than read: BasicAmount minus Discount, so a basic amount of
            // 1000 with Discount 100 gives 900.
            decimal CalcPartTotal = salesRow.BasicAmount - salesRow.Discount;
            template = template.Replace("{{PTV}}", ReportHelpers.ZeroHyphenAmount(CalcPartTotal));
            // The four forward taxes print as stored; an interstate sale would normally carry IGST
            // and a local one CGST and SGST, and zeros pass through the amount formatter like any
            // other value.
            template = template.Replace("{{PCGST}}", ReportHelpers.ZeroHyphenAmount(salesRow.CGST));
            template = template.Replace("{{PSGST}}", ReportHelpers.ZeroHyphenAmount(salesRow.SGST));
            template = template.Replace("{{PIGST}}", ReportHelpers.ZeroHyphenAmount(salesRow.IGST));
            template = template.Replace("{{PCESS}}", ReportHelpers.ZeroHyphenAmount(salesRow.Cess));
            // ITAX is the forward tax total less the reverse-charge total; for example CGST 81,
            // SGST 81, IGST 0, Cess 0 and no reverse tax give 162.
            decimal TotalTax = salesRow.CGST + salesRow.SGST + salesRow.IGST + salesRow.Cess;
            decimal TotalRTax = salesRow.ReverseCGST + salesRow.ReverseSGST + salesRow.ReverseIGST + salesRow.ReverseCess;
            template = template.Replace("{{ITAX}}", ReportHelpers.ZeroHyphenAmount(TotalTax - TotalRTax));

            // A null ERNo removes the placeholder rather than printing any text.
            template = template.Replace("{{ERNO}}", salesRow.ERNo);

            // The subtotal adds each forward tax to PTV and subtracts the reverse-charge total, so
            // it always equals PTV plus ITAX; continuing the example, 900 + 162 = 1062.
            decimal CalcSubTotal = CalcPartTotal + salesRow.CGST + salesRow.SGST + salesRow.IGST + salesRow.Cess - TotalRTax;
            template = template.Replace("{{IST}}", ReportHelpers.ZeroHyphenAmount(CalcSubTotal));
            // Handling, insurance and other charges are printed individually and then added into
            // the grand total below.
            template = template.Replace("{{IHC}}", ReportHelpers.ZeroHyphenAmount(salesRow.HandlingCharge));
            template = template.Replace("{{IIC}}", ReportHelpers.ZeroHyphenAmount(salesRow.InsuranceCharge));
            template = template.Replace("{{IOC}}", ReportHelpers.ZeroHyphenAmount(salesRow.OtherCharge));
            // Rounding is a stored adjustment that may be negative; it is added as is, not
            // computed from the total.
            template = template.Replace("{{IROUND}}", ReportHelpers.ZeroHyphenAmount(salesRow.Rounding));
            // The grand total adds the three charges and the rounding to the subtotal; for example
            // 1062 + 20 + 0 + 0 − 0.40 = 1081.60.
            decimal CalcTotal = CalcSubTotal + salesRow.HandlingCharge + salesRow.InsuranceCharge + salesRow.OtherCharge + salesRow.Rounding;
            // Math.Round with two places uses banker's rounding by default, so a midpoint such as
            // 1081.605 becomes 1081.60; the same rounded value feeds the words on the next line,
            // keeping figure and words in step.
            template = template.Replace("{{ITOTAL}}", ReportHelpers.ZeroHyphenAmount(Math.Round(CalcTotal, 2)));
            template = template.Replace("{{ITOTALWORDS}}", ReportHelpers.RupeesInwords(Math.Round(CalcTotal, 2)));

            // The individual reverse-charge amounts print here even though their sum was already
            // taken out of ITAX and IST above.
            template = template.Replace("{{RCGST}}", ReportHelpers.ZeroHyphenAmount(salesRow.ReverseCGST));
            template = template.Replace("{{RSGST}}", ReportHelpers.ZeroHyphenAmount(salesRow.ReverseSGST));
            template = template.Replace("{{RIGST}}", ReportHelpers.ZeroHyphenAmount(salesRow.ReverseIGST));
            template = template.Replace("{{RCESS}}", ReportHelpers.ZeroHyphenAmount(salesRow.ReverseCess));

            /*********** Replacing the products *************/
            var product = ReportHelpers.GetString(template, "<REPEAT>", "</REPEAT>");
            // The row fragments are fetched only after every header placeholder is filled, so any
            // header placeholder that sits inside a repeating fragment is already replaced in each
            // copy.
            var taxSplit = ReportHelpers.GetString(template, "<REPEAT2>", "</REPEAT2>");

            // GetBase runs twice, first for the REPEAT pair and then on its own result for REPEAT2
            // with suffix 2; the last lines fill <BASEREPEAT> and <BASEREPEAT2>, so the base must
            // carry those markers for any row to appear.
            var baseTemplate = ReportHelpers.GetBase(template, "<REPEAT>", "</REPEAT>");
            baseTemplate = ReportHelpers.GetBase(baseTemplate, "<REPEAT2>", "</REPEAT2>", "2");

            // newProduct holds the row being filled and newProducts the joined rows; both start
            // empty so a sale without lines inserts nothing.
            string newProduct = "";
            string newProducts = "";
            // count is raised before use, so the first line prints serial number 1, the second 2,
            // in detail order.
            var count = 0;

            var taxSplitList = new List<TaxSplit>();
            foreach (var item in salesRow.Item)
            {
                // Each line restarts from the untouched product fragment, so one line's values
                // never carry into the next.
                newProduct = product;
                count += 1;
                var queryItems = $"SELECT * FROM Items WHERE Id={item.ItemsId}";
                // Item master data (name, HSN/SAC, MRP, batch, expiry, unit) is read with one
                // query per line, keyed by the line's ItemsId.
                var items = Items.GetData(Database.Query(queryItems).FirstOrDefault());

                newProduct = newProduct.Replace("{{SNO}}", count.ToString());
                newProduct = newProduct.Replace("{{PRODUCTNAME}}", items.Name);
                // Serial number and description are wrapped in a labelled div only when non-empty,
                // so an empty value removes the placeholder and no bare label prints; both must be
                // non-null, since Length is read directly.
                newProduct = newProduct.Replace("{{SERIALNO}}", item.SerialNo.Length > 0 ? $"<div class='serial'>S.No.: <b>{item.SerialNo}</b></div>" : "");
                newProduct = newProduct.Replace("{{DESCRIPTION}}", item.Description.Length > 0 ? $"<div class='details'>Details: <b>{item.Description}</b></div>" : "");
                newProduct = newProduct.Replace("{{HSNSAC}}", items.HSNSAC);
                newProduct = newProduct.Replace("{{MRP}}", ReportHelpers.ZeroHyphenAmount(items.MRP));
                newProduct = newProduct.Replace("{{BNO}}", items.BatchNo);
                // Expiry prints as two-digit month and two-digit year separated by a slash.
                newProduct = newProduct.Replace("{{EXDATE}}", items.Expiry.ToString("MM/yy"));
                // Quantity uses its own ToString, not the amount formatter, so its text follows
                // the quantity's type and the current culture.
                newProduct = newProduct.Replace("{{QTY}}", item.Quantity.ToString());
                newProduct = newProduct.Replace("{{UOM}}", items.Unit);
                newProduct = newProduct.Replace("{{RATE}}", ReportHelpers.ZeroHyphenAmount(item.Rate));
                // BAMT is recomputed as Quantity times Rate, for example 3 × 250 = 750, while PDA
                // below takes the stored SubTotal as the line's taxable value.
                decimal CalcBasic = item.Quantity * item.Rate;
                newProduct = newProduct.Replace("{{BAMT}}", ReportHelpers.ZeroHyphenAmount(CalcBasic));
                newProduct = newProduct.Replace("{{DISC}}", ReportHelpers.ZeroHyphenAmount(item.Discount));
                // CalcSub is kept in a variable because the same value goes into the tax split
                // below as TaxableValue.
                decimal CalcSub = item.SubTotal;
                newProduct = newProduct.Replace("{{PDA}}", ReportHelpers.ZeroHyphenAmount(CalcSub));
                // CTR, STR, ITR and CCR print the line's rates; CTA, STA, ITA and CCA after them
                // print the matching amounts.
                newProduct = newProduct.Replace("{{CTR}}", ReportHelpers.ZeroHyphenAmount(item.CGST));
                newProduct = newProduct.Replace("{{STR}}", ReportHelpers.ZeroHyphenAmount(item.SGST));
                newProduct = newProduct.Replace("{{ITR}}", ReportHelpers.ZeroHyphenAmount(item.IGST));
                newProduct = newProduct.Replace("{{CCR}}", ReportHelpers.ZeroHyphenAmount(item.Cess));

                newProduct = newProduct.Replace("{{CTA}}", ReportHelpers.ZeroHyphenAmount(item.CGSTAmount));
                newProduct = newProduct.Replace("{{STA}}", ReportHelpers.ZeroHyphenAmount(item.SGSTAmount));
                newProduct = newProduct.Replace("{{ITA}}", ReportHelpers.ZeroHyphenAmount(item.IGSTAmount));
                newProduct = newProduct.Replace("{{CCA}}", ReportHelpers.ZeroHyphenAmount(item.CessAmount));

                // Each line also stores its rates and amounts in a TaxSplit, so the summary can be
                // built once every line is known; rates are copied as stored and normalised in the
                // next loop.
                taxSplitList.Add(new TaxSplit
                {
                    ITaxRate = item.IGST,
                    ITaxAmount = item.IGSTAmount,
                    CessAmount = item.CessAmount,
                    TaxableValue = CalcSub,
                    CTaxRate = item.CGST,
                    CTaxAmount = item.CGSTAmount,
                    STaxRate = item.SGST,
                    STaxAmount = item.SGSTAmount
                });

                // Rendered rows are joined in detail order with no separator, so any spacing must
                // live inside the fragment.
                newProducts += newProduct;
            }

            // Every split gets both views of its rate so lines can share one grouping key: a local
            // line with CGST 9, SGST 9 and IGST 0 gets ITaxRate 18, and an interstate line with
            // IGST 12 and no CGST gets CTaxRate 6 and then STaxRate 6.
            foreach (var item in taxSplitList)
            {
                if (item.ITaxRate == 0)
                {
                    item.ITaxRate = item.CTaxRate + item.STaxRate;
                }
                else if (item.CTaxRate == 0)
                {
                    // This branch runs only when ITaxRate was non-zero on entry, so the halving
                    // never uses a rate just summed above.
                    item.CTaxRate = item.ITaxRate / 2;
                }
                // This check runs for every split, including ones just summed; a line with CGST 6,
                // SGST 0 and IGST 0 gets ITaxRate 6 and then STaxRate 3.
                if (item.STaxRate == 0)
                {
                    item.STaxRate = item.ITaxRate / 2;
                }
            }

            var newTaxSplits = "";
            // Splits are grouped by the normalised ITaxRate and ordered ascending; the first split
            // in each group supplies the printed CGST and SGST rates, so within a group the
            // displayed component rates are the earliest line's.
            var unique = taxSplitList.GroupBy(a => a.ITaxRate).Select(a => a.First()).OrderBy(a => a.ITaxRate);

            decimal totalTaxValue = 0;
            decimal totalCgst = 0;
            decimal totalSgst = 0;
            decimal totalIgst = 0;
            // For each distinct rate the whole list is filtered and summed again; lines of 500 and
            // 300 at 18 (CGST 45 and 27) and one of 200 at IGST 12 (IGST 24) give a 12% row with
            // TV 200 and IGA 24, then an 18% row with TV 800, CGA 72 and SGA 72.
            foreach (var u in unique)
            {
                string tSplit = taxSplit;
                decimal taxValue = taxSplitList.Where(a => a.ITaxRate == u.ITaxRate).Sum(a => a.TaxableValue);
                decimal cgst = taxSplitList.Where(a => a.ITaxRate == u.ITaxRate).Sum(a => a.CTaxAmount);
                decimal sgst = taxSplitList.Where(a => a.ITaxRate == u.ITaxRate).Sum(a => a.STaxAmount);
                decimal igst = taxSplitList.Where(a => a.ITaxRate == u.ITaxRate).Sum(a => a.ITaxAmount);

                // Rates are joined to a percent sign through their default ToString, so they do
                // not pass through the amount formatter used for the sums.
                tSplit = tSplit.Replace("{{CG}}", u.CTaxRate + "%");
                tSplit = tSplit.Replace("{{SG}}", u.STaxRate + "%");
                tSplit = tSplit.Replace("{{IG}}", u.ITaxRate + "%");
                tSplit = tSplit.Replace("{{TV}}", ReportHelpers.ZeroHyphenAmount(taxValue));
                tSplit = tSplit.Replace("{{CGA}}", ReportHelpers.ZeroHyphenAmount(cgst));
                tSplit = tSplit.Replace("{{SGA}}", ReportHelpers.ZeroHyphenAmount(sgst));
                tSplit = tSplit.Replace("{{IGA}}", ReportHelpers.ZeroHyphenAmount(igst));

                // Running totals add each group's sums, so across all groups they equal the sums
                // over every line; the example gives TTV 1000, TCG 72, TSG 72 and TIG 24.
                totalTaxValue += taxValue;
                totalCgst += cgst;
                totalSgst += sgst;
                totalIgst += igst;
                // Tax-split rows are joined in ascending rate order with no separator.
                newTaxSplits += tSplit;
            }

            // Totals go into the base, not into the row fragments; with no detail lines there are
            // no groups and every total stays 0.
            baseTemplate = baseTemplate.Replace("{{TTV}}", ReportHelpers.ZeroHyphenAmount(totalTaxValue));
            baseTemplate = baseTemplate.Replace("{{TCG}}", ReportHelpers.ZeroHyphenAmount(totalCgst));
            baseTemplate = baseTemplate.Replace("{{TSG}}", ReportHelpers.ZeroHyphenAmount(totalSgst));
            baseTemplate = baseTemplate.Replace("{{TIG}}", ReportHelpers.ZeroHyphenAmount(totalIgst));
            // Product rows go in first, then tax-split rows; with no lines both markers become
            // empty strings.
            baseTemplate = baseTemplate.Replace("<BASEREPEAT>", newProducts);
            template = baseTemplate.Replace("<BASEREPEAT2>", newTaxSplits);

            return template;
        }

        /// <summary>
        /// Builds a sales return the way SelectedSalesInvoice builds a sale, with these
        /// differences: return templates, details from SaleReturnDetails, original invoice number
        /// and date in place of PO number and supply time, the billing state as place of supply,
        /// and no shipping block.
        /// </summary>
        public static string SelectedSalesReturnInvoice(int SalesReturnId)
        {
            // A missing SalesReturn id gives null here and an empty string on the next line.
            var salesRow = Database.GetList<SalesReturn>().Where(a => a.Id == SalesReturnId).FirstOrDefault();
            if (null == salesRow)
                return "";

            // InterstateSale equal to 1 selects other-return; every other value selects
            // local-return.
            string type = "local-return";
            if (salesRow.InterstateSale == 1)
                type = "other-return";

            var template = LoadInvoiceTemplate(type);
            if (template == "")
                return "";

            // Detail rows are matched on SalesReturnId and appended to the row's Item collection
            // before the product loop reads it.
            string detailsSql = $"SELECT * FROM SaleReturnDetails WHERE SalesReturnId={salesRow.Id}";
            foreach (var query in Database.Query(detailsSql))
            {
                salesRow.Item.Add(SaleReturnDetails.GetData(query));
            }

            // As for sales, the first PROFILE row must exist and the bank row is the one with
            // AccountId 0.
            var profileData = Database.Result<Profile>(Database.Query("SELECT TOP 1 * FROM PROFILE")).FirstOrDefault();
            var profileState = States.GetData(Database.Select(new States { Id = profileData.StateId }).FirstOrDefault());
            var bankDetails = BankDetails.GetData(Database.Query("SELECT * FROM BankDetails WHERE AccountId=0").FirstOrDefault());

            // No shipping party is read for returns, so the place of supply is always the billing
            // party's state and both lookups below use the same Id.
            var supplyStateId = salesRow.BilledTo.StateId;

            var billState = States.GetData(Database.Select(new States { Id = salesRow.BilledTo.StateId }).FirstOrDefault());
            var shipState = States.GetData(Database.Select(new States { Id = supplyStateId }).FirstOrDefault());

            // Company, bank, payment and reverse-charge placeholders follow the same rules as for
            // sales: PAYBY only for mode 1, BANK for any mode above 1, Yes for any non-zero
            // ReverseCharge.
            template = template.Replace("{{PATH}}", ReportHelpers.GetPath());
            template = template.Replace("{{COMPANY}}", profileData.Name);
            template = template.Replace("{{ADDRESS}}", profileData.Address);
            template = template.Replace("{{CITY}}", profileData.City);
            template = template.Replace("{{PIN}}", profileData.Pincode);
            template = template.Replace("{{STATE}}", profileState.Name);
            template = template.Replace("{{PHONE}}", profileData.Phone);
            template = template.Replace("{{FAX}}", profileData.Fax);
            template = template.Replace("{{MOBILE}}", profileData.Mobile);
            template = template.Replace("{{EMAIL}}", profileData.Email);
            template = template.Replace("{{WEBSITE}}", profileData.Website);
            template = template.Replace("{{STATECODE}}", profileState.Code);
            template = template.Replace("{{GSTIN}}", profileData.GSTin);

            /****************************** Bank Details ******************/
            template = template.Replace("{{BANK}}", bankDetails.BankName);
            template = template.Replace("{{BRANCH}}", bankDetails.Branch);
            template = template.Replace("{{ANO}}", bankDetails.AccountNo);
            template = template.Replace("{{ATYPE}}", bankDetails.AccountType);
            template = template.Replace("{{IFSC}}", bankDetails.IFSCCode);

            template = template.Replace("{{PAYBY}}", salesRow.PaymentMode == 1 ? salesRow.PayByDate.ToString("dd-MM-yyyy") : "");
            template = template.Replace("{{BILLTYPE}}", salesRow.PaymentMode == 0 ? "CASH" : salesRow.PaymentMode == 1 ? "CREDIT" : "BANK");
            template = template.Replace("{{TRC}}", salesRow.ReverseCharge == 0 ? "No" : "Yes");

            /**************************** Invoice details *****************/
            template = template.Replace("{{INVNO}}", salesRow.InvoiceNo.ToString());
            template = template.Replace("{{INVDATE}}", salesRow.InvoiceDate.ToString("dd-MM-yyyy"));
            template = template.Replace("{{INVDATETIME}}", salesRow.InvoiceDate.ToString("dd-MM-yyyy h:mm tt"));
            // OINVNO and OINVDATE print the original invoice number and its date, with the date in
            // the same day-month-year pattern as INVDATE.
            template = template.Replace("{{OINVNO}}", salesRow.OriginalInvNo);
            template = template.Replace("{{OINVDATE}}", salesRow.OriginalInvDate.ToString("dd-MM-yyyy"));

            template = template.Replace("{{MOT}}", salesRow.TransportMode);
            template = template.Replace("{{VNO}}", salesRow.VehicleNo);

            // SUPPLYPC prints the billing state's name and code, since shipState was looked up
            // from BilledTo.StateId.
            template = template.Replace("{{SUPPLYPC}}", shipState.Name + " (" + shipState.Code + ")");

            /**************************** Billing Details *****************/
            template = template.Replace("{{BCOMPANY}}", salesRow.BilledTo.Name);
            template = template.Replace("{{BADDRESS}}", salesRow.BilledTo.Address);
            template = template.Replace("{{BCITY}}", salesRow.BilledTo.City);
            template = template.Replace("{{BPIN}}", salesRow.BilledTo.Pincode);
            template = template.Replace("{{BSTATE}}", billState.Name);
            template = template.Replace("{{BPHONE}}", salesRow.BilledTo.Phone);
            template = template.Replace("{{BFAX}}", salesRow.BilledTo.Fax);
            template = template.Replace("{{BMOBILE}}", salesRow.BilledTo.Mobile);
            template = template.Replace("{{BSCODE}}", billState.Code);
            template = template.Replace("{{BGST}}", salesRow.BilledTo.GSTin);


            /************************ Calculations ***********************/
            template = template.Replace("{{TQTY}}", ReportHelpers.ZeroHyphenAmount(salesRow.TotalQuantity));
            template = template.Replace("{{PBV}}", ReportHelpers.ZeroHyphenAmount(salesRow.BasicAmount));
            template = template.Replace("{{PDISC}}", ReportHelpers.ZeroHyphenAmount(salesRow.InvoiceDiscount));
            // Totals follow the same chain as for sales: PTV is BasicAmount minus Discount, IST
            // adds forward taxes and subtracts reverse taxes, and ITOTAL adds the charges and
            // rounding before rounding to two places.
            decimal CalcPartTotal = salesRow.BasicAmount - salesRow.Discount;
            template = template.Replace("{{PTV}}", ReportHelpers.ZeroHyphenAmount(CalcPartTotal));
            template = template.Replace("{{PCGST}}", ReportHelpers.ZeroHyphenAmount(salesRow.CGST));
            template = template.Replace("{{PSGST}}", ReportHelpers.ZeroHyphenAmount(salesRow.SGST));
            template = template.Replace("{{PIGST}}", ReportHelpers.ZeroHyphenAmount(salesRow.IGST));
            template = template.Replace("{{PCESS}}", ReportHelpers.ZeroHyphenAmount(salesRow.Cess));
            decimal TotalTax = salesRow.CGST + salesRow.SGST + salesRow.IGST + salesRow.Cess;
            decimal TotalRTax = salesRow.ReverseCGST + salesRow.ReverseSGST + salesRow.ReverseIGST + salesRow.ReverseCess;
            // ITAX again nets reverse-charge tax out of forward tax, so IST equals PTV plus this
            // figure.
            template = template.Replace("{{ITAX}}", ReportHelpers.ZeroHyphenAmount(TotalTax - TotalRTax));

            template = template.Replace("{{ERNO}}", salesRow.ERNo);

            decimal CalcSubTotal = CalcPartTotal + salesRow.CGST + salesRow.SGST + salesRow.IGST + salesRow.Cess - TotalRTax;
            template = template.Replace("{{IST}}", ReportHelpers.ZeroHyphenAmount(CalcSubTotal));
            template = template.Replace("{{IHC}}", ReportHelpers.ZeroHyphenAmount(salesRow.HandlingCharge));
            template = template.Replace("{{IIC}}", ReportHelpers.ZeroHyphenAmount(salesRow.InsuranceCharge));
            template = template.Replace("{{IOC}}", ReportHelpers.ZeroHyphenAmount(salesRow.OtherCharge));
            template = template.Replace("{{IROUND}}", ReportHelpers.ZeroHyphenAmount(salesRow.Rounding));
            decimal CalcTotal = CalcSubTotal + salesRow.HandlingCharge + salesRow.InsuranceCharge + salesRow.OtherCharge + salesRow.Rounding;
            // The total printed in figures and in words uses the same two-place value, with
            // midpoints rounded to even.
            template = template.Replace("{{ITOTAL}}", ReportHelpers.ZeroHyphenAmount(Math.Round(CalcTotal, 2)));
            template = template.Replace("{{ITOTALWORDS}}", ReportHelpers.RupeesInwords(Math.Round(CalcTotal, 2)));

            template = template.Replace("{{RCGST}}", ReportHelpers.ZeroHyphenAmount(salesRow.ReverseCGST));
            template = template.Replace("{{RSGST}}", ReportHelpers.ZeroHyphenAmount(salesRow.ReverseSGST));
            template = template.Replace("{{RIGST}}", ReportHelpers.ZeroHyphenAmount(salesRow.ReverseIGST));
            template = template.Replace("{{RCESS}}", ReportHelpers.ZeroHyphenAmount(salesRow.ReverseCess));

            /*********** Replacing the products *************/
            var product = ReportHelpers.GetString(template, "<REPEAT>", "</REPEAT>");
            // The repeating fragments are taken after header replacement, as in the sales invoice,
            // so both fragments already have header values.
            var taxSplit = ReportHelpers.GetString(template, "<REPEAT2>", "</REPEAT2>");

            var baseTemplate = ReportHelpers.GetBase(template, "<REPEAT>", "</REPEAT>");
            // The second GetBase works on the first one's result, so both markers end up in one
            // base string.
            baseTemplate = ReportHelpers.GetBase(baseTemplate, "<REPEAT2>", "</REPEAT2>", "2");

            string newProduct = "";
            string newProducts = "";
            var count = 0;

            var taxSplitList = new List<TaxSplit>();
            // Each return line fills a product row and adds a TaxSplit in the same way as sales
            // lines.
            foreach (var item in salesRow.Item)
            {
                newProduct = product;
                count += 1;
                var queryItems = $"SELECT * FROM Items WHERE Id={item.ItemsId}";
                // One Items query per line supplies the master data; a line whose ItemsId has no
                // Items row is not skipped here.
                var items = Items.GetData(Database.Query(queryItems).FirstOrDefault());

                newProduct = newProduct.Replace("{{SNO}}", count.ToString());
                newProduct = newProduct.Replace("{{PRODUCTNAME}}", items.Name);
                // Only non-empty serial numbers and descriptions get their labelled div; empty
                // ones remove the placeholder.
                newProduct = newProduct.Replace("{{SERIALNO}}", item.SerialNo.Length > 0 ? $"<div class='serial'>S.No.: <b>{item.SerialNo}</b></div>" : "");
                newProduct = newProduct.Replace("{{DESCRIPTION}}", item.Description.Length > 0 ? $"<div class='details'>Details: <b>{item.Description}</b></div>" : "");
                newProduct = newProduct.Replace("{{HSNSAC}}", items.HSNSAC);
                newProduct = newProduct.Replace("{{MRP}}", ReportHelpers.ZeroHyphenAmount(items.MRP));
                newProduct = newProduct.Replace("{{BNO}}", items.BatchNo);
                newProduct = newProduct.Replace("{{EXDATE}}", items.Expiry.ToString("MM/yy"));
                newProduct = newProduct.Replace("{{QTY}}", item.Quantity.ToString());
                newProduct = newProduct.Replace("{{UOM}}", items.Unit);
                newProduct = newProduct.Replace("{{RATE}}", ReportHelpers.ZeroHyphenAmount(item.Rate));
                // BAMT is Quantity times Rate, while PDA and the tax split use the stored
                // SubTotal.
                decimal CalcBasic = item.Quantity * item.Rate;
                newProduct = newProduct.Replace("{{BAMT}}", ReportHelpers.ZeroHyphenAmount(CalcBasic));
                newProduct = newProduct.Replace("{{DISC}}", ReportHelpers.ZeroHyphenAmount(item.Discount));
                decimal CalcSub = item.SubTotal;
                newProduct = newProduct.Replace("{{PDA}}", ReportHelpers.ZeroHyphenAmount(CalcSub));
                newProduct = newProduct.Replace("{{CTR}}", ReportHelpers.ZeroHyphenAmount(item.CGST));
                newProduct = newProduct.Replace("{{STR}}", ReportHelpers.ZeroHyphenAmount(item.SGST));
                newProduct = newProduct.Replace("{{ITR}}", ReportHelpers.ZeroHyphenAmount(item.IGST));
                newProduct = newProduct.Replace("{{CCR}}", ReportHelpers.ZeroHyphenAmount(item.Cess));

                newProduct = newProduct.Replace("{{CTA}}", ReportHelpers.ZeroHyphenAmount(item.CGSTAmount));
                newProduct = newProduct.Replace("{{STA}}", ReportHelpers.ZeroHyphenAmount(item.SGSTAmount));
                newProduct = newProduct.Replace("{{ITA}}", ReportHelpers.ZeroHyphenAmount(item.IGSTAmount));
                newProduct = newProduct.Replace("{{CCA}}", ReportHelpers.ZeroHyphenAmount(item.CessAmount));

                taxSplitList.Add(new TaxSplit
                {
                    ITaxRate = item.IGST,
                    ITaxAmount = item.IGSTAmount,
                    CessAmount = item.CessAmount,
                    TaxableValue = CalcSub,
                    CTaxRate = item.CGST,
                    CTaxAmount = item.CGSTAmount,
                    STaxRate = item.SGST,
                    STaxAmount = item.SGSTAmount
                });

                newProducts += newProduct;
            }

            // Same normalisation as for sales: a zero integrated rate becomes CGST plus SGST,
            // otherwise a zero CGST becomes half the integrated rate, and any zero SGST then
            // becomes half of ITaxRate.
            foreach (var item in taxSplitList)
            {
                if (item.ITaxRate == 0)
                {
                    item.ITaxRate = item.CTaxRate + item.STaxRate;
                }
                else if (item.CTaxRate == 0)
                {
                    item.CTaxRate = item.ITaxRate / 2;
                }
                if (item.STaxRate == 0)
                {
                    item.STaxRate = item.ITaxRate / 2;
                }
            }

            var newTaxSplits = "";
            // Distinct normalised rates in ascending order each become one tax-split row, with
            // component rates from the group's first line.
            var unique = taxSplitList.GroupBy(a => a.ITaxRate).Select(a => a.First()).OrderBy(a => a.ITaxRate);

            decimal totalTaxValue = 0;
            decimal totalCgst = 0;
            decimal totalSgst = 0;
            decimal totalIgst = 0;
            foreach (var u in unique)
            {
                string tSplit = taxSplit;
                // Group sums repeat the filter for each amount, so every row's totals cover
                // exactly the lines sharing its ITaxRate.
                decimal taxValue = taxSplitList.Where(a => a.ITaxRate == u.ITaxRate).Sum(a => a.TaxableValue);
                decimal cgst = taxSplitList.Where(a => a.ITaxRate == u.ITaxRate).Sum(a => a.CTaxAmount);
                decimal sgst = taxSplitList.Where(a => a.ITaxRate == u.ITaxRate).Sum(a => a.STaxAmount);
                decimal igst = taxSplitList.Where(a => a.ITaxRate == u.ITaxRate).Sum(a => a.ITaxAmount);

                tSplit = tSplit.Replace("{{CG}}", u.CTaxRate + "%");
                tSplit = tSplit.Replace("{{SG}}", u.STaxRate + "%");
                tSplit = tSplit.Replace("{{IG}}", u.ITaxRate + "%");
                tSplit = tSplit.Replace("{{TV}}", ReportHelpers.ZeroHyphenAmount(taxValue));
                tSplit = tSplit.Replace("{{CGA}}", ReportHelpers.ZeroHyphenAmount(cgst));
                tSplit = tSplit.Replace("{{SGA}}", ReportHelpers.ZeroHyphenAmount(sgst));
                tSplit = tSplit.Replace("{{IGA}}", ReportHelpers.ZeroHyphenAmount(igst));

                // The accumulated totals equal the sums over all return lines, because every line
                // belongs to exactly one group.
                totalTaxValue += taxValue;
                totalCgst += cgst;
                totalSgst += sgst;
                totalIgst += igst;
                newTaxSplits += tSplit;
            }

            baseTemplate = baseTemplate.Replace("{{TTV}}", ReportHelpers.ZeroHyphenAmount(totalTaxValue));
            baseTemplate = baseTemplate.Replace("{{TCG}}", ReportHelpers.ZeroHyphenAmount(totalCgst));
            baseTemplate = baseTemplate.Replace("{{TSG}}", ReportHelpers.ZeroHyphenAmount(totalSgst));
            baseTemplate = baseTemplate.Replace("{{TIG}}", ReportHelpers.ZeroHyphenAmount(totalIgst));
            // Product rows are inserted before the tax-split rows, matching the marker order in
            // the base.
            baseTemplate = baseTemplate.Replace("<BASEREPEAT>", newProducts);
            template = baseTemplate.Replace("<BASEREPEAT2>", newTaxSplits);

            return template;
        }

        /// <summary>
        /// Builds a purchases return document from PurchasesReturn and PurchaseReturnDetails,
        /// reusing the sales return templates and swapping the heading text on the base just before
        /// the rows are inserted.
        /// </summary>
        public static string SelectedPurchasesReturnInvoice(int PurchasesReturnId)
        {
            // A missing PurchasesReturn id gives null and an empty result on the next line.
            var purchasesReturnRow = Database.GetList<PurchasesReturn>().Where(a => a.Id == PurchasesReturnId).FirstOrDefault();
            if (null == purchasesReturnRow)
                return "";

            // The same local-return and other-return templates as sales returns are chosen, again
            // only InterstateSale 1 selecting other-return.
            string type = "local-return";
            if (purchasesReturnRow.InterstateSale == 1)
                type = "other-return";

            var template = LoadInvoiceTemplate(type);
            if (template == "")
                return "";

            // Detail rows are matched on PurchasesReturnId and appended to the row's Item
            // collection before the product loop.
            string detailsSql = $"SELECT * FROM PurchaseReturnDetails WHERE PurchasesReturnId={purchasesReturnRow.Id}";
            foreach (var query in Database.Query(detailsSql))
            {
                purchasesReturnRow.Item.Add(PurchaseReturnDetails.GetData(query));
            }

            // The company profile and the AccountId 0 bank row are the same ones used for sales
            // documents.
            var profileData = Database.Result<Profile>(Database.Query("SELECT TOP 1 * FROM PROFILE")).FirstOrDefault();
            var profileState = States.GetData(Database.Select(new States { Id = profileData.StateId }).FirstOrDefault());
            var bankDetails = BankDetails.GetData(Database.Query("SELECT * FROM BankDetails WHERE AccountId=0").FirstOrDefault());
            
            // Both state lookups use BilledTo.StateId, so the billing state and the place of
            // supply print the same name and code.
            var billState = States.GetData(Database.Select(new States { Id = purchasesReturnRow.BilledTo.StateId }).FirstOrDefault());
            var shipState = States.GetData(Database.Select(new States { Id = purchasesReturnRow.BilledTo.StateId }).FirstOrDefault());

            template = template.Replace("{{PATH}}", ReportHelpers.GetPath());
            template = template.Replace("{{COMPANY}}", profileData.Name);
            template = template.Replace("{{ADDRESS}}", profileData.Address);
            template = template.Replace("{{CITY}}", profileData.City);
            template = template.Replace("{{PIN}}", profileData.Pincode);
            template = template.Replace("{{STATE}}", profileState.Name);
            template = template.Replace("{{PHONE}}", profileData.Phone);
            template = template.Replace("{{FAX}}", profileData.Fax);
            template = template.Replace("{{MOBILE}}", profileData.Mobile);
            template = template.Replace("{{EMAIL}}", profileData.Email);
            template = template.Replace("{{WEBSITE}}", profileData.Website);
            template = template.Replace("{{STATECODE}}", profileState.Code);
            template = template.Replace("{{GSTIN}}", profileData.GSTin);

            /****************************** Bank Details ******************/
            template = template.Replace("{{BANK}}", bankDetails.BankName);
            template = template.Replace("{{BRANCH}}", bankDetails.Branch);
            template = template.Replace("{{ANO}}", bankDetails.AccountNo);
            template = template.Replace("{{ATYPE}}", bankDetails.AccountType);
            template = template.Replace("{{IFSC}}", bankDetails.IFSCCode);

            // Payment placeholders map the same way as elsewhere: a pay-by date only for mode 1,
            // CASH for 0, CREDIT for 1, BANK for anything else.
            template = template.Replace("{{PAYBY}}", purchasesReturnRow.PaymentMode == 1 ? purchasesReturnRow.PayByDate.ToString("dd-MM-yyyy") : "");
            template = template.Replace("{{BILLTYPE}}", purchasesReturnRow.PaymentMode == 0 ? "CASH" : purchasesReturnRow.PaymentMode == 1 ? "CREDIT" : "BANK");
            template = template.Replace("{{TRC}}", purchasesReturnRow.ReverseCharge == 0 ? "No" : "Yes");

            /**************************** Invoice details *****************/
            template = template.Replace("{{INVNO}}", purchasesReturnRow.InvoiceNo.ToString());
            template = template.Replace("{{INVDATE}}", purchasesReturnRow.InvoiceDate.ToString("dd-MM-yyyy"));
            template = template.Replace("{{INVDATETIME}}", purchasesReturnRow.InvoiceDate.ToString("dd-MM-yyyy h:mm tt"));
            // The original invoice number and date print under OINVNO and OINVDATE, the date in
            // day-month-year form.
            template = template.Replace("{{OINVNO}}", purchasesReturnRow.OriginalInvNo);
            template = template.Replace("{{OINVDATE}}", purchasesReturnRow.OriginalInvDate.ToString("dd-MM-yyyy"));

            template = template.Replace("{{MOT}}", purchasesReturnRow.TransportMode);
            template = template.Replace("{{VNO}}", purchasesReturnRow.VehicleNo);

            template = template.Replace("{{SUPPLYPC}}", shipState.Name + " (" + shipState.Code + ")");

            /**************************** Billing Details *****************/
            template = template.Replace("{{BCOMPANY}}", purchasesReturnRow.BilledTo.Name);
            template = template.Replace("{{BADDRESS}}", purchasesReturnRow.BilledTo.Address);
            template = template.Replace("{{BCITY}}", purchasesReturnRow.BilledTo.City);
            template = template.Replace("{{BPIN}}", purchasesReturnRow.BilledTo.Pincode);
            template = template.Replace("{{BSTATE}}", billState.Name);
            template = template.Replace("{{BPHONE}}", purchasesReturnRow.BilledTo.Phone);
            template = template.Replace("{{BFAX}}", purchasesReturnRow.BilledTo.Fax);
            template = template.Replace("{{BMOBILE}}", purchasesReturnRow.BilledTo.Mobile);
            template = template.Replace("{{BSCODE}}", billState.Code);
            template = template.Replace("{{BGST}}", purchasesReturnRow.BilledTo.GSTin);


            /************************ Calculations ***********************/
            template = template.Replace("{{TQTY}}", ReportHelpers.ZeroHyphenAmount(purchasesReturnRow.TotalQuantity));
            template = template.Replace("{{PBV}}", ReportHelpers.ZeroHyphenAmount(purchasesReturnRow.BasicAmount));
            template = template.Replace("{{PDISC}}", ReportHelpers.ZeroHyphenAmount(purchasesReturnRow.InvoiceDiscount));
            // PTV is BasicAmount minus Discount; with 2000 and 0 it is 2000.
            decimal CalcPartTotal = purchasesReturnRow.BasicAmount - purchasesReturnRow.Discount;
            template = template.Replace("{{PTV}}", ReportHelpers.ZeroHyphenAmount(CalcPartTotal));
            template = template.Replace("{{PCGST}}", ReportHelpers.ZeroHyphenAmount(purchasesReturnRow.CGST));
            template = template.Replace("{{PSGST}}", ReportHelpers.ZeroHyphenAmount(purchasesReturnRow.SGST));
            template = template.Replace("{{PIGST}}", ReportHelpers.ZeroHyphenAmount(purchasesReturnRow.IGST));
            template = template.Replace("{{PCESS}}", ReportHelpers.ZeroHyphenAmount(purchasesReturnRow.Cess));
            decimal TotalTax = purchasesReturnRow.CGST + purchasesReturnRow.SGST + purchasesReturnRow.IGST + purchasesReturnRow.Cess;
            decimal TotalRTax = purchasesReturnRow.ReverseCGST + purchasesReturnRow.ReverseSGST + purchasesReturnRow.ReverseIGST + purchasesReturnRow.ReverseCess;
            template = template.Replace("{{ITAX}}", ReportHelpers.ZeroHyphenAmount(TotalTax - TotalRTax));

            template = template.Replace("{{ERNO}}", purchasesReturnRow.ERNo);

            // IST adds the forward taxes to PTV and subtracts the reverse-charge total, so it
            // equals PTV plus ITAX.
            decimal CalcSubTotal = CalcPartTotal + purchasesReturnRow.CGST + purchasesReturnRow.SGST + purchasesReturnRow.IGST + purchasesReturnRow.Cess - TotalRTax;
            template = template.Replace("{{IST}}", ReportHelpers.ZeroHyphenAmount(CalcSubTotal));
            template = template.Replace("{{IHC}}", ReportHelpers.ZeroHyphenAmount(purchasesReturnRow.HandlingCharge));
            template = template.Replace("{{IIC}}", ReportHelpers.ZeroHyphenAmount(purchasesReturnRow.InsuranceCharge));
            template = template.Replace("{{IOC}}", ReportHelpers.ZeroHyphenAmount(purchasesReturnRow.OtherCharge));
            template = template.Replace("{{IROUND}}", ReportHelpers.ZeroHyphenAmount(purchasesReturnRow.Rounding));
            // The grand total adds charges and rounding to IST and is rounded to two places,
            // midpoints to even, before both the figure and the words are produced.
            decimal CalcTotal = CalcSubTotal + purchasesReturnRow.HandlingCharge + purchasesReturnRow.InsuranceCharge + purchasesReturnRow.OtherCharge + purchasesReturnRow.Rounding;
            template = template.Replace("{{ITOTAL}}", ReportHelpers.ZeroHyphenAmount(Math.Round(CalcTotal, 2)));
            template = template.Replace("{{ITOTALWORDS}}", ReportHelpers.RupeesInwords(Math.Round(CalcTotal, 2)));

            template = template.Replace("{{RCGST}}", ReportHelpers.ZeroHyphenAmount(purchasesReturnRow.ReverseCGST));
            template = template.Replace("{{RSGST}}", ReportHelpers.ZeroHyphenAmount(purchasesReturnRow.ReverseSGST));
            template = template.Replace("{{RIGST}}", ReportHelpers.ZeroHyphenAmount(purchasesReturnRow.ReverseIGST));
            template = template.Replace("{{RCESS}}", ReportHelpers.ZeroHyphenAmount(purchasesReturnRow.ReverseCess));

            /*********** Replacing the products *************/
            var product = ReportHelpers.GetString(template, "<REPEAT>", "</REPEAT>");
            // Fragments are fetched after header replacement, so header values inside them are
            // already filled.
            var taxSplit = ReportHelpers.GetString(template, "<REPEAT2>", "</REPEAT2>");

            var baseTemplate = ReportHelpers.GetBase(template, "<REPEAT>", "</REPEAT>");
            baseTemplate = ReportHelpers.GetBase(baseTemplate, "<REPEAT2>", "</REPEAT2>", "2");

            string newProduct = "";
            string newProducts = "";
            var count = 0;

            var taxSplitList = new List<TaxSplit>();
            // Each purchases return line fills one product row and one TaxSplit, exactly as sales
            // lines do.
            foreach (var item in purchasesReturnRow.Item)
            {
                newProduct = product;
                count += 1;
                var queryItems = $"SELECT * FROM Items WHERE Id={item.ItemsId}";
                var items = Items.GetData(Database.Query(queryItems).FirstOrDefault());

                newProduct = newProduct.Replace("{{SNO}}", count.ToString());
                newProduct = newProduct.Replace("{{PRODUCTNAME}}", items.Name);
                // Empty serial numbers and descriptions remove their placeholders; non-empty ones
                // are wrapped in labelled divs.
                newProduct = newProduct.Replace("{{SERIALNO}}", item.SerialNo.Length > 0 ? $"<div class='serial'>S.No.: <b>{item.SerialNo}</b></div>" : "");
                newProduct = newProduct.Replace("{{DESCRIPTION}}", item.Description.Length > 0 ? $"<div class='details'>Details: <b>{item.Description}</b></div>" : "");
                newProduct = newProduct.Replace("{{HSNSAC}}", items.HSNSAC);
                newProduct = newProduct.Replace("{{MRP}}", ReportHelpers.ZeroHyphenAmount(items.MRP));
                newProduct = newProduct.Replace("{{BNO}}", items.BatchNo);
                newProduct = newProduct.Replace("{{EXDATE}}", items.Expiry.ToString("MM/yy"));
                newProduct = newProduct.Replace("{{QTY}}", item.Quantity.ToString());
                newProduct = newProduct.Replace("{{UOM}}", items.Unit);
                newProduct = newProduct.Replace("{{RATE}}", ReportHelpers.ZeroHyphenAmount(item.Rate));
                // BAMT is Quantity times Rate, for example 4 × 50 = 200, separate from the stored
                // SubTotal used for PDA.
                decimal CalcBasic = item.Quantity * item.Rate;
                newProduct = newProduct.Replace("{{BAMT}}", ReportHelpers.ZeroHyphenAmount(CalcBasic));
                newProduct = newProduct.Replace("{{DISC}}", ReportHelpers.ZeroHyphenAmount(item.Discount));
                decimal CalcSub = item.SubTotal;
                newProduct = newProduct.Replace("{{PDA}}", ReportHelpers.ZeroHyphenAmount(CalcSub));
                newProduct = newProduct.Replace("{{CTR}}", ReportHelpers.ZeroHyphenAmount(item.CGST));
                newProduct = newProduct.Replace("{{STR}}", ReportHelpers.ZeroHyphenAmount(item.SGST));
                newProduct = newProduct.Replace("{{ITR}}", ReportHelpers.ZeroHyphenAmount(item.IGST));
                newProduct = newProduct.Replace("{{CCR}}", ReportHelpers.ZeroHyphenAmount(item.Cess));

                newProduct = newProduct.Replace("{{CTA}}", ReportHelpers.ZeroHyphenAmount(item.CGSTAmount));
                newProduct = newProduct.Replace("{{STA}}", ReportHelpers.ZeroHyphenAmount(item.SGSTAmount));
                newProduct = newProduct.Replace("{{ITA}}", ReportHelpers.ZeroHyphenAmount(item.IGSTAmount));
                newProduct = newProduct.Replace("{{CCA}}", ReportHelpers.ZeroHyphenAmount(item.CessAmount));

                taxSplitList.Add(new TaxSplit
                {
                    ITaxRate = item.IGST,
                    ITaxAmount = item.IGSTAmount,
                    CessAmount = item.CessAmount,
                    TaxableValue = CalcSub,
                    CTaxRate = item.CGST,
                    CTaxAmount = item.CGSTAmount,
                    STaxRate = item.SGST,
                    STaxAmount = item.SGSTAmount
                });

                newProducts += newProduct;
            }

            foreach (var item in taxSplitList)
            {
                // A zero integrated rate is rebuilt from CGST plus SGST; otherwise missing halves
                // are set to half the integrated rate, so 12 gives 6 and 6.
                if (item.ITaxRate == 0)
                {
                    item.ITaxRate = item.CTaxRate + item.STaxRate;
                }
                else if (item.CTaxRate == 0)
                {
                    item.CTaxRate = item.ITaxRate / 2;
                }
                if (item.STaxRate == 0)
                {
                    item.STaxRate = item.ITaxRate / 2;
                }
            }

            var newTaxSplits = "";
            // Groups are keyed on the normalised ITaxRate and printed in ascending order, using
            // the first line's component rates.
            var unique = taxSplitList.GroupBy(a => a.ITaxRate).Select(a => a.First()).OrderBy(a => a.ITaxRate);

            decimal totalTaxValue = 0;
            decimal totalCgst = 0;
            decimal totalSgst = 0;
            decimal totalIgst = 0;
            foreach (var u in unique)
            {
                string tSplit = taxSplit;
                // Each amount is summed over the lines sharing this group's ITaxRate.
                decimal taxValue = taxSplitList.Where(a => a.ITaxRate == u.ITaxRate).Sum(a => a.TaxableValue);
                decimal cgst = taxSplitList.Where(a => a.ITaxRate == u.ITaxRate).Sum(a => a.CTaxAmount);
                decimal sgst = taxSplitList.Where(a => a.ITaxRate == u.ITaxRate).Sum(a => a.STaxAmount);
                decimal igst = taxSplitList.Where(a => a.ITaxRate == u.ITaxRate).Sum(a => a.ITaxAmount);

                tSplit = tSplit.Replace("{{CG}}", u.CTaxRate + "%");
                tSplit = tSplit.Replace("{{SG}}", u.STaxRate + "%");
                tSplit = tSplit.Replace("{{IG}}", u.ITaxRate + "%");
                tSplit = tSplit.Replace("{{TV}}", ReportHelpers.ZeroHyphenAmount(taxValue));
                tSplit = tSplit.Replace("{{CGA}}", ReportHelpers.ZeroHyphenAmount(cgst));
                tSplit = tSplit.Replace("{{SGA}}", ReportHelpers.ZeroHyphenAmount(sgst));
                tSplit = tSplit.Replace("{{IGA}}", ReportHelpers.ZeroHyphenAmount(igst));

                // Group sums are added into the totals, so the totals cover every line once.
                totalTaxValue += taxValue;
                totalCgst += cgst;
                totalSgst += sgst;
                totalIgst += igst;
                newTaxSplits += tSplit;
            }

            // Totals are filled into the base before the rows are inserted, and are 0 when there
            // are no lines.
            baseTemplate = baseTemplate.Replace("{{TTV}}", ReportHelpers.ZeroHyphenAmount(totalTaxValue));
            baseTemplate = baseTemplate.Replace("{{TCG}}", ReportHelpers.ZeroHyphenAmount(totalCgst));
            baseTemplate = baseTemplate.Replace("{{TSG}}", ReportHelpers.ZeroHyphenAmount(totalSgst));
            baseTemplate = baseTemplate.Replace("{{TIG}}", ReportHelpers.ZeroHyphenAmount(totalIgst));
            // The heading is swapped on the base after the row fragments were lifted out and
            // before they are put back, so only an exact, case-sensitive match outside the row
            // fragments changes; a template without that phrase is left as is.
            baseTemplate = baseTemplate.Replace("TAX INVOICE / SALES RETURN", "TAX INVOICE / PURCHASES RETURN");
            // Product rows go in first, then tax-split rows; with no lines both markers become
            // empty.
            baseTemplate = baseTemplate.Replace("<BASEREPEAT>", newProducts);
            template = baseTemplate.Replace("<BASEREPEAT2>", newTaxSplits);

            return template;
        }

        /// <summary>
        /// Resolves a template name to its text: a file under Formats wins over the built-in
        /// resource, and a name with neither gives an empty string, which every caller treats as
        /// failure.
        /// </summary>
        private static string LoadInvoiceTemplate(string type)
        {
            // Names map to invoice-gst-{type}.html, so local-return gives
            // invoice-gst-local-return.html; triplicate and duplicate map instead to the numbered
            // files 01 and 02.
            var fName = $"invoice-gst-{type}.html";
            switch (type)
            {
                case "triplicate":
                    fName = "invoice-gst-01.html";
                    break;

                case "duplicate":
                    fName = "invoice-gst-02.html";
                    break;
            }

            // The Formats path is relative, so it resolves against the process's current
            // directory; a file found there replaces the built-in copy without recompiling.
            if (System.IO.File.Exists($"Formats/{fName}"))
            {
                return System.IO.File.ReadAllText($"Formats/{fName}");
            }
            // The fallback switch lowercases the name, while the file name above keeps the given
            // case; triplicate and duplicate have no resource case, so they give an empty string
            // when their files are missing.
            switch (type.ToLower())
            {
                case "local":
                    return Resources.invoice_gst_local;

                case "local-return":
                    return Resources.invoice_gst_local_return;

                case "other":
                    return Resources.invoice_gst_other;

                case "other-return":
                    return Resources.invoice_gst_other_return;

                // Any other name with no matching file ends here with an empty string.
                default:
                    return "";
            }
        }
    }
}

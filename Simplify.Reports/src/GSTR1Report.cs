/*
 * Builds the five GSTR-1 sections (B2B, B2CL, B2CS, CDNR, CDNUR) from the sales and sales returns
 * dated within a range. Each section is written as a CSV file in a "GST Files" folder on the
 * desktop, and an HTML summary is returned. Prepare is the only public entry point. It loads the
 * state list and the seller profile once into static fields, deletes the previous CSVs, then runs
 * the five section builders in order. Each builder splits every invoice or return into one row per
 * tax rate, fills its instance list and writes its CSV from a resource template. Prepare then
 * reads those same lists back to build HTML tables, which replace placeholders in another resource
 * template.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Simplify.Core.DataHelpers;
using Simplify.Core.Models;

namespace Simplify.Reports
{
    /// <summary>
    /// Row lists are instance fields, so the HTML step in Prepare sees exactly what the builders
    /// collected. The state list and profile are static and shared by every instance.
    /// </summary>
    public class GSTR1Report
    {
        /// <summary>
        /// B2B rows, one per invoice and tax rate, filled by B2BReport and read again by Prepare
        /// for the HTML table. Nothing clears these lists, so they keep rows from every Prepare
        /// call made on the same instance.
        /// </summary>
        private List<B2B> b2bEntries = new List<B2B>();
        private List<B2CL> b2clEntries = new List<B2CL>();
        /// <summary>
        /// B2CS rows: first one per sale and rate, plus negative rows from returns. B2CSReport then
        /// replaces the list with the rows merged on rate, place of supply and type.
        /// </summary>
        private List<B2CS> b2csEntries = new List<B2CS>();
        private List<CDNR> cdnrEntries = new List<CDNR>();
        private List<CDNUR> cdnurEntries = new List<CDNUR>();
        /// <summary>
        /// Loaded by the first Prepare and kept for the life of the process. Every place-of-supply
        /// lookup uses First, which throws if a StateId has no matching state.
        /// </summary>
        private static List<States> states { get; set; }
        /// <summary>
        /// The seller's own profile. IsB2CLSale uses its state, and the HTML header uses its
        /// details. Prepare loads it once, so it must be set before any builder or IsB2CLSale runs.
        /// </summary>
        private static Profile profile { get; set; }

        /// <summary>
        /// Collects B2B rows from sales in the range whose BilledTo GSTIN has 15 characters, then
        /// writes b2b.csv if any rows exist.
        /// </summary>
        private void B2BReport(DateTime from, DateTime upto)
        {
            foreach (Sales sale in Database.GetList<Sales>().Where(a => a.InvoiceDate >= from && a.InvoiceDate <= upto))
            {
                // A GSTIN of exactly 15 characters is the only test for a registered buyer. Any
                // other length, including an empty one, leaves the sale to B2CL or B2CS.
                if (sale.BilledTo.GSTin.Length == 15)
                {
                    var saleDetails = Database.GetList<SaleDetails>().Where(a => a.SalesId == sale.Id);
                    // Groups the lines by their combined rate (IGST, or CGST + SGST when IGST is
                    // zero) and keeps the first line of each group as a sample, ordered by that
                    // rate. Example: lines at IGST 12, 18 and 18 give two samples, 12 then 18, and
                    // so two B2B rows.
                    var saleBrokenUpGSTRate = saleDetails.GroupBy(a => a.IGST == .00M ? (a.CGST + a.SGST) : (a.IGST)).Distinct().Select(a => a.First()).OrderBy(a => a.IGST == .00M ? (a.CGST + a.SGST) : (a.IGST));
                    foreach (var rate in saleBrokenUpGSTRate)
                    {
                        // Every rate row repeats the whole invoice value and header fields. Only
                        // rate, taxable value and cess differ between the rows of one invoice.
                        B2B b2b = new B2B
                        {
                            GSTin = sale.BilledTo.GSTin,
                            EComGSTin = "",
                            ReverseCharge = sale.ReverseCharge == 1 ? true : false,
                            InvoiceNo = sale.InvoiceNo.ToString(),
                            InvoiceDate = sale.InvoiceDate,
                            PlaceOfSupply = states.First(a => a.Id == sale.ShippedTo.StateId).Code,
                            InvoiceValue = sale.InvoiceValue,
                            InvoiceType = "Regular",
                            TaxableValue = 0,
                            TaxRate = 0,
                            CessAmount = 0
                        };
                        // The sample line picks the branch. A non-zero IGST means the lines are
                        // matched on IGST alone.
                        if (rate.IGST != .00M)
                        {
                            b2b.TaxRate = rate.IGST;
                            // Taxable value is the sum of SubTotal over the lines at this rate.
                            // Example: lines of 1000 and 500 at IGST 18 give 1500, and their cess
                            // amounts are summed the same way.
                            b2b.TaxableValue = saleDetails.Where(a => a.IGST == rate.IGST).Sum(a => a.SubTotal);
                            b2b.CessAmount = saleDetails.Where(a => a.IGST == rate.IGST).Sum(a => a.CessAmount);
                        }
                        else
                        {
                            b2b.TaxRate = (rate.CGST + rate.SGST);
                            // The lines without IGST are matched on the CGST + SGST total, not on
                            // each part. So 9 + 9 and 6 + 12 would both count toward rate 18.
                            b2b.TaxableValue = saleDetails.Where(a => a.IGST == .00M && (a.CGST + a.SGST) == (rate.CGST + rate.SGST)).Sum(a => a.SubTotal);
                            b2b.CessAmount = saleDetails.Where(a => a.IGST == .00M && (a.CGST + a.SGST) == (rate.CGST + rate.SGST)).Sum(a => a.CessAmount);
                        }
                        b2bEntries.Add(b2b);
                    }
                }
            }
            // No rows means no file. Prepare has already deleted any earlier b2b.csv, so the
            // folder is left without one.
            if (b2bEntries.Count == 0)
                return;

            // The resource's first line is the CSV header and its second is the row pattern with
            // {{...}} placeholders. Further lines are ignored, and a template with fewer than two
            // lines would fail on the index.
            var b2bTemp = Resources.b2b.Split('\n');
            string line = b2bTemp[1];
            string report = b2bTemp[0];
            foreach (B2B entry in b2bEntries)
            {
                string content = line;
                content = content.Replace("{{GSTIN}}", entry.GSTin);
                content = content.Replace("{{INO}}", entry.InvoiceNo);
                // Dates use dd-MMM-yyyy with the current culture's month names, and amounts always
                // show two decimals.
                content = content.Replace("{{IDATE}}", entry.InvoiceDate.ToString("dd-MMM-yyyy"));
                content = content.Replace("{{IVALUE}}", entry.InvoiceValue.ToString("0.00"));
                content = content.Replace("{{POS}}", entry.PlaceOfSupply);
                content = content.Replace("{{RC}}", entry.ReverseCharge ? "Y" : "N");
                content = content.Replace("{{ITYPE}}", entry.InvoiceType);
                content = content.Replace("{{ECOMGSTIN}}", entry.EComGSTin);
                content = content.Replace("{{TRATE}}", entry.TaxRate.ToString("0.00"));
                content = content.Replace("{{TVALUE}}", entry.TaxableValue.ToString("0.00"));
                content = content.Replace("{{CESSAMT}}", entry.CessAmount.ToString("0.00"));

                // Rows are joined with Environment.NewLine, so row endings follow the platform
                // rather than the template.
                report = report + Environment.NewLine + content;
            }
            // Every builder makes sure the folder exists before writing, and WriteAllText replaces
            // any file of the same name.
            string FilePath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + @"\GST Files";
            if (!Directory.Exists(FilePath))
                Directory.CreateDirectory(FilePath);

            File.WriteAllText(FilePath + @"\b2b.csv", report);
        }

        /// <summary>
        /// Collects B2CL rows: sales to unregistered buyers, shipped to another state, with an
        /// invoice value above 250000. It makes one row per tax rate and writes b2cl.csv.
        /// </summary>
        private void B2CLReport(DateTime from, DateTime upto)
        {
            // Bounds are inclusive on both ends. A DateTime upto at midnight leaves out later
            // times on that day. Only invoices strictly above 250000 are considered here.
            foreach (Sales sale in Database.GetList<Sales>().Where(a => a.InvoiceDate >= from && a.InvoiceDate <= upto && a.InvoiceValue > 250000))
            {
                // IsB2CLSale repeats the value test and adds the GSTIN and out-of-state tests, so
                // only sales passing all three reach the rate split.
                if (IsB2CLSale(sale))
                {
                    var saleDetails = Database.GetList<SaleDetails>().Where(a => a.SalesId == sale.Id);
                    var saleBrokenUpGSTRate = saleDetails.GroupBy(a => a.IGST == .00M ? (a.CGST + a.SGST) : (a.IGST)).Distinct().Select(a => a.First()).OrderBy(a => a.IGST == .00M ? (a.CGST + a.SGST) : (a.IGST));
                    foreach (var rate in saleBrokenUpGSTRate)
                    {
                        // B2CL rows carry no buyer GSTIN or reverse-charge flag. The per-rate
                        // split below is the same as in B2B.
                        B2CL b2cl = new B2CL
                        {
                            EComGSTin = "",
                            InvoiceNo = sale.InvoiceNo.ToString(),
                            InvoiceDate = sale.InvoiceDate,
                            PlaceOfSupply = states.First(a => a.Id == sale.ShippedTo.StateId).Code,
                            InvoiceValue = sale.InvoiceValue,
                            TaxableValue = 0,
                            TaxRate = 0,
                            CessAmount = 0
                        };
                        if (rate.IGST != .00M)
                        {
                            b2cl.TaxRate = rate.IGST;
                            b2cl.TaxableValue = saleDetails.Where(a => a.IGST == rate.IGST).Sum(a => a.SubTotal);
                            b2cl.CessAmount = saleDetails.Where(a => a.IGST == rate.IGST).Sum(a => a.CessAmount);
                        }
                        else
                        {
                            b2cl.TaxRate = (rate.CGST + rate.SGST);
                            b2cl.TaxableValue = saleDetails.Where(a => a.IGST == .00M && (a.CGST + a.SGST) == (rate.CGST + rate.SGST)).Sum(a => a.SubTotal);
                            b2cl.CessAmount = saleDetails.Where(a => a.IGST == .00M && (a.CGST + a.SGST) == (rate.CGST + rate.SGST)).Sum(a => a.CessAmount);
                        }
                        b2clEntries.Add(b2cl);
                    }
                }
            }
            // An empty list returns before writing, as in B2BReport.
            if (b2clEntries.Count == 0)
                return;

            var b2clTemp = Resources.b2cl.Split('\n');
            string line = b2clTemp[1];
            string report = b2clTemp[0];
            foreach (B2CL entry in b2clEntries)
            {
                string content = line;
                content = content.Replace("{{INO}}", entry.InvoiceNo);
                content = content.Replace("{{IDATE}}", entry.InvoiceDate.ToString("dd-MMM-yyyy"));
                content = content.Replace("{{IVALUE}}", entry.InvoiceValue.ToString("0.00"));
                content = content.Replace("{{POS}}", entry.PlaceOfSupply);
                content = content.Replace("{{ECOMGSTIN}}", entry.EComGSTin);
                content = content.Replace("{{TRATE}}", entry.TaxRate.ToString("0.00"));
                content = content.Replace("{{TVALUE}}", entry.TaxableValue.ToString("0.00"));
                content = content.Replace("{{CESSAMT}}", entry.CessAmount.ToString("0.00"));

                report = report + Environment.NewLine + content;
            }
            string FilePath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + @"\GST Files";
            if (!Directory.Exists(FilePath))
                Directory.CreateDirectory(FilePath);

            File.WriteAllText(FilePath + @"\b2cl.csv", report);
        }

        /// <summary>
        /// Collects B2CS rows from the remaining unregistered sales and from returns not tied to a
        /// B2CL invoice. It merges them by rate, place of supply and type, then writes b2cs.csv.
        /// </summary>
        private void B2CSReport(DateTime from, DateTime upto)
        {
            foreach (Sales sale in Database.GetList<Sales>().Where(a => a.InvoiceDate >= from && a.InvoiceDate <= upto))
            {
                // This is the complement of the B2CL test within unregistered buyers. An
                // unregistered sale goes here unless it is both out of state and above 250000.
                if (sale.BilledTo.GSTin.Length != 15 && !IsB2CLSale(sale))
                {
                    var saleDetails = Database.GetList<SaleDetails>().Where(a => a.SalesId == sale.Id);
                    var saleBrokenUpGSTRate = saleDetails.GroupBy(a => a.IGST == .00M ? (a.CGST + a.SGST) : (a.IGST)).Distinct().Select(a => a.First()).OrderBy(a => a.IGST == .00M ? (a.CGST + a.SGST) : (a.IGST));
                    foreach (var rate in saleBrokenUpGSTRate)
                    {
                        // Type is fixed to OE here and for return rows, so in effect the merge key
                        // is rate and place of supply. Invoice number and value are not kept,
                        // because the rows are totals.
                        B2CS b2cs = new B2CS
                        {
                            Type = "OE",
                            EComGSTin = "",
                            PlaceOfSupply = states.First(a => a.Id == sale.ShippedTo.StateId).Code,
                            TaxableValue = 0,
                            TaxRate = 0,
                            CessAmount = 0
                        };
                        // Same rate split as B2B, but each row only carries the amounts for its
                        // rate.
                        if (rate.IGST != .00M)
                        {
                            b2cs.TaxRate = rate.IGST;
                            b2cs.TaxableValue = saleDetails.Where(a => a.IGST == rate.IGST).Sum(a => a.SubTotal);
                            b2cs.CessAmount = saleDetails.Where(a => a.IGST == rate.IGST).Sum(a => a.CessAmount);
                        }
                        else
                        {
                            b2cs.TaxRate = (rate.CGST + rate.SGST);
                            b2cs.TaxableValue = saleDetails.Where(a => a.IGST == .00M && (a.CGST + a.SGST) == (rate.CGST + rate.SGST)).Sum(a => a.SubTotal);
                            b2cs.CessAmount = saleDetails.Where(a => a.IGST == .00M && (a.CGST + a.SGST) == (rate.CGST + rate.SGST)).Sum(a => a.CessAmount);
                        }
                        b2csEntries.Add(b2cs);
                    }
                }
            }
            // Returns from unregistered buyers that are not against a B2CL invoice are netted
            // into these rows line by line; only the others are CDNUR notes.
            foreach (SalesReturn sale in Database.GetList<SalesReturn>().Where(a => a.InvoiceDate >= from && a.InvoiceDate <= upto && a.BilledTo.GSTin.Length != 15 && !IsB2CLReturn(a)))
                foreach (SaleReturnDetails item in Database.GetList<SaleReturnDetails>().Where(a => a.SalesReturnId == sale.Id))
                    b2csEntries.Add(new B2CS { Type = "OE", EComGSTin = "", PlaceOfSupply = states.First(a => a.Id == sale.BilledTo.StateId).Code, TaxRate = item.IGST != .00M ? item.IGST : (item.CGST + item.SGST), TaxableValue = -item.SubTotal, CessAmount = -item.CessAmount });
            // Reached with an empty list only when neither sales nor returns gave a row.
            if (b2csEntries.Count == 0)
                return;

            // Rows are visited sorted by rate, then place of supply, then type. The first row with
            // a given key becomes the running total that later rows add into. Example: rate 18 at
            // one place with taxable values 1000 and 500 and a return of -200 ends as one row of
            // 1300.
            var entries = new List<B2CS>();

            foreach (B2CS entry in b2csEntries.OrderBy(a => a.TaxRate).ThenBy(a => a.PlaceOfSupply).ThenBy(a => a.Type))
            {
                // FirstOrDefault scans the merged list for each row, so the merged rows come out
                // in the sorted order.
                var sum = entries.FirstOrDefault(a => a.TaxRate == entry.TaxRate && a.PlaceOfSupply == entry.PlaceOfSupply && a.Type == entry.Type);
                if (sum != null)
                {
                    // The first row object is changed in place rather than copied.
                    sum.TaxableValue += entry.TaxableValue;
                    sum.CessAmount += entry.CessAmount;
                }
                else
                    entries.Add(entry);
            }

            // The merged list replaces the raw rows, so the CSV and Prepare's HTML table both show
            // totals. A total can be zero or negative when returns exceed sales at that rate and
            // place.
            b2csEntries = entries;

            var b2csTemp = Resources.b2cs.Split('\n');
            string line = b2csTemp[1];
            string report = b2csTemp[0];
            foreach (B2CS entry in b2csEntries)
            {
                string content = line;
                content = content.Replace("{{ITYPE}}", entry.Type);
                content = content.Replace("{{POS}}", entry.PlaceOfSupply);
                content = content.Replace("{{ECOMGSTIN}}", entry.EComGSTin);
                content = content.Replace("{{TRATE}}", entry.TaxRate.ToString("0.00"));
                content = content.Replace("{{TVALUE}}", entry.TaxableValue.ToString("0.00"));
                content = content.Replace("{{CESSAMT}}", entry.CessAmount.ToString("0.00"));

                report = report + Environment.NewLine + content;
            }
            string FilePath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + @"\GST Files";
            if (!Directory.Exists(FilePath))
                Directory.CreateDirectory(FilePath);

            File.WriteAllText(FilePath + @"\b2cs.csv", report);
        }

        /// <summary>
        /// Collects one CDNR row per return and tax rate for buyers with a 15-character GSTIN, then
        /// writes cdnr.csv. The return's own number and date fill the voucher fields, and its
        /// OriginalInvNo and OriginalInvDate fill the invoice fields.
        /// </summary>
        private void CDNRReport(DateTime from, DateTime upto)
        {
            foreach (SalesReturn sale in Database.GetList<SalesReturn>().Where(a => a.InvoiceDate >= from && a.InvoiceDate <= upto))
            {
                if (sale.BilledTo.GSTin.Length == 15)
                {
                    var saleDetails = Database.GetList<SaleReturnDetails>().Where(a => a.SalesReturnId == sale.Id);
                    var saleBrokenUpGSTRate = saleDetails.GroupBy(a => a.IGST == .00M ? (a.CGST + a.SGST) : (a.IGST)).Distinct().Select(a => a.First()).OrderBy(a => a.IGST == .00M ? (a.CGST + a.SGST) : (a.IGST));
                    foreach (var rate in saleBrokenUpGSTRate)
                    {
                        // Document type, reason and pre-GST flag are the same for every note.
                        // Place of supply comes from the BilledTo state, not the ShippedTo state
                        // used for sales.
                        CDNR cdnr = new CDNR
                        {
                            GSTin = sale.BilledTo.GSTin,
                            VoucherNo = sale.InvoiceNo.ToString(),
                            VoucherDate = sale.InvoiceDate,
                            InvoiceNo = sale.OriginalInvNo.ToString(),
                            InvoiceDate = sale.OriginalInvDate,
                            PlaceOfSupply = states.First(a => a.Id == sale.BilledTo.StateId).Code,
                            DocumentType = "C",
                            PreGST = false,
                            ReasonForIssuing = "01",
                            VoucherValue = sale.InvoiceValue,
                            TaxableValue = 0,
                            TaxRate = 0,
                            CessAmount = 0
                        };
                        // Return lines are split by rate as sale lines are. The amounts stay
                        // positive here, unlike the negative rows B2CS adds for returns.
                        if (rate.IGST != .00M)
                        {
                            cdnr.TaxRate = rate.IGST;
                            cdnr.TaxableValue = saleDetails.Where(a => a.IGST == rate.IGST).Sum(a => a.SubTotal);
                            cdnr.CessAmount = saleDetails.Where(a => a.IGST == rate.IGST).Sum(a => a.CessAmount);
                        }
                        else
                        {
                            cdnr.TaxRate = (rate.CGST + rate.SGST);
                            cdnr.TaxableValue = saleDetails.Where(a => a.IGST == .00M && (a.CGST + a.SGST) == (rate.CGST + rate.SGST)).Sum(a => a.SubTotal);
                            cdnr.CessAmount = saleDetails.Where(a => a.IGST == .00M && (a.CGST + a.SGST) == (rate.CGST + rate.SGST)).Sum(a => a.CessAmount);
                        }
                        cdnrEntries.Add(cdnr);
                    }
                }
            }
            if (cdnrEntries.Count == 0)
                return;

            var cdnrTemp = Resources.cdnr.Split('\n');
            string line = cdnrTemp[1];
            string report = cdnrTemp[0];
            foreach (CDNR entry in cdnrEntries)
            {
                string content = line;
                content = content.Replace("{{GSTIN}}", entry.GSTin);
                content = content.Replace("{{INO}}", entry.InvoiceNo);
                content = content.Replace("{{IDATE}}", entry.InvoiceDate.ToString("dd-MMM-yyyy"));
                content = content.Replace("{{VNO}}", entry.VoucherNo);
                content = content.Replace("{{VDATE}}", entry.VoucherDate.ToString("dd-MMM-yyyy"));
                content = content.Replace("{{RVALUE}}", entry.VoucherValue.ToString("0.00"));
                content = content.Replace("{{POS}}", entry.PlaceOfSupply);
                content = content.Replace("{{REASON}}", entry.ReasonForIssuing);
                content = content.Replace("{{DTYPE}}", entry.DocumentType);
                content = content.Replace("{{TRATE}}", entry.TaxRate.ToString("0.00"));
                content = content.Replace("{{TVALUE}}", entry.TaxableValue.ToString("0.00"));
                content = content.Replace("{{CESSAMT}}", entry.CessAmount.ToString("0.00"));
                content = content.Replace("{{PREGST}}", entry.PreGST ? "Y" : "N");

                report = report + Environment.NewLine + content;
            }
            string FilePath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + @"\GST Files";
            if (!Directory.Exists(FilePath))
                Directory.CreateDirectory(FilePath);

            // As with the other sections, this file only exists when at least one note was found.
            File.WriteAllText(FilePath + @"\cdnr.csv", report);
        }

        /// <summary>
        /// Collects CDNUR rows for unregistered buyers' returns whose original invoice was a B2CL
        /// sale, one row per rate, and writes cdnur.csv.
        /// </summary>
        private void CDNURReport(DateTime from, DateTime upto)
        {
            foreach (SalesReturn sale in Database.GetList<SalesReturn>().Where(a => a.InvoiceDate >= from && a.InvoiceDate <= upto))
            {
                // Only returns against a B2CL invoice are reported here, as B2CL; B2CS nets the
                // others.
                if (sale.BilledTo.GSTin.Length != 15 && IsB2CLReturn(sale))
                {
                    var saleDetails = Database.GetList<SaleReturnDetails>().Where(a => a.SalesReturnId == sale.Id);
                    var saleBrokenUpGSTRate = saleDetails.GroupBy(a => a.IGST == .00M ? (a.CGST + a.SGST) : (a.IGST)).Distinct().Select(a => a.First()).OrderBy(a => a.IGST == .00M ? (a.CGST + a.SGST) : (a.IGST));
                    foreach (var rate in saleBrokenUpGSTRate)
                    {
                        // URType is fixed to B2CL because only returns linked to a B2CL sale reach
                        // this point.
                        CDNUR cdnur = new CDNUR
                        {
                            URType = "B2CL",
                            VoucherNo = sale.InvoiceNo.ToString(),
                            VoucherDate = sale.InvoiceDate,
                            InvoiceNo = sale.OriginalInvNo.ToString(),
                            InvoiceDate = sale.OriginalInvDate,
                            PlaceOfSupply = states.First(a => a.Id == sale.BilledTo.StateId).Code,
                            DocumentType = "C",
                            PreGST = false,
                            ReasonForIssuing = "01",
                            VoucherValue = sale.InvoiceValue,
                            TaxableValue = 0,
                            TaxRate = 0,
                            CessAmount = 0
                        };
                        // Same per-rate matching as CDNRReport, with totals taken from the return
                        // lines.
                        if (rate.IGST != .00M)
                        {
                            cdnur.TaxRate = rate.IGST;
                            cdnur.TaxableValue = saleDetails.Where(a => a.IGST == rate.IGST).Sum(a => a.SubTotal);
                            cdnur.CessAmount = saleDetails.Where(a => a.IGST == rate.IGST).Sum(a => a.CessAmount);
                        }
                        else
                        {
                            cdnur.TaxRate = (rate.CGST + rate.SGST);
                            cdnur.TaxableValue = saleDetails.Where(a => a.IGST == .00M && (a.CGST + a.SGST) == (rate.CGST + rate.SGST)).Sum(a => a.SubTotal);
                            cdnur.CessAmount = saleDetails.Where(a => a.IGST == .00M && (a.CGST + a.SGST) == (rate.CGST + rate.SGST)).Sum(a => a.CessAmount);
                        }
                        cdnurEntries.Add(cdnur);
                    }
                }
            }
            if (cdnurEntries.Count == 0)
                return;

            var cdnurTemp = Resources.cdnur.Split('\n');
            string line = cdnurTemp[1];
            string report = cdnurTemp[0];
            foreach (CDNUR entry in cdnurEntries)
            {
                string content = line;
                content = content.Replace("{{URTYPE}}", entry.URType);
                content = content.Replace("{{INO}}", entry.InvoiceNo);
                content = content.Replace("{{IDATE}}", entry.InvoiceDate.ToString("dd-MMM-yyyy"));
                content = content.Replace("{{VNO}}", entry.VoucherNo);
                content = content.Replace("{{VDATE}}", entry.VoucherDate.ToString("dd-MMM-yyyy"));
                content = content.Replace("{{RVALUE}}", entry.VoucherValue.ToString("0.00"));
                content = content.Replace("{{POS}}", entry.PlaceOfSupply);
                content = content.Replace("{{REASON}}", entry.ReasonForIssuing);
                content = content.Replace("{{DTYPE}}", entry.DocumentType);
                content = content.Replace("{{TRATE}}", entry.TaxRate.ToString("0.00"));
                content = content.Replace("{{TVALUE}}", entry.TaxableValue.ToString("0.00"));
                content = content.Replace("{{CESSAMT}}", entry.CessAmount.ToString("0.00"));
                content = content.Replace("{{PREGST}}", entry.PreGST ? "Y" : "N");

                report = report + Environment.NewLine + content;
            }
            string FilePath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + @"\GST Files";
            if (!Directory.Exists(FilePath))
                Directory.CreateDirectory(FilePath);

            File.WriteAllText(FilePath + @"\cdnur.csv", report);
        }

        /// <summary>
        /// A B2CL sale is to an unregistered buyer, shipped out of state and above 250000.
        /// </summary>
        private static bool IsB2CLSale(Sales sale)
        {
            // Reads the static profile, which Prepare loads before any builder runs. The value
            // test is strict. Example: an unregistered sale of 250000.00 goes to B2CS, while
            // 250000.01 shipped to another state goes to B2CL. A same-state sale of any value
            // stays B2CS.
            return sale.BilledTo.GSTin.Length != 15 && sale.ShippedTo.StateId != profile.StateId && sale.InvoiceValue > 250000;
        }

        /// <summary>
        /// A return is against a B2CL invoice when its original invoice number names a B2CL sale.
        /// </summary>
        private static bool IsB2CLReturn(SalesReturn sale)
        {
            // Matches the sale's invoice number, as text, against OriginalInvNo, and reads the
            // whole Sales list for each return it checks. A return whose original number names no
            // B2CL sale counts as B2CS, and so do returns whose number matches no sale at all.
            return Database.GetList<Sales>().Any(a => a.InvoiceNo.ToString() == sale.OriginalInvNo && IsB2CLSale(a));
        }

        /// <summary>
        /// Runs the whole report for the inclusive date range and returns the filled HTML. The CSV
        /// files are written as a side effect.
        /// </summary>
        public string Prepare(DateTime from, DateTime upto)
        {
            // These null checks load states and profile once per process. Later changes to either
            // in the database are not seen by this class until the process restarts.
            if (states == null)
                states = Database.GetList<States>().ToList();

            if (profile == null)
                profile = Database.GetList<Profile>().FirstOrDefault();

            // Creating the folder here lets the deletes below work on a known path.
            string FilePath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + @"\GST Files";
            if (!Directory.Exists(FilePath))
                Directory.CreateDirectory(FilePath);

            // Old files are removed first because a builder with no rows returns without writing,
            // which would otherwise leave a stale file from an earlier range. File.Delete does
            // nothing for a missing file. Any other error, such as a file held open, is swallowed,
            // and that file is left in place.
            try
            {
                File.Delete(FilePath + @"\b2b.csv");
                File.Delete(FilePath + @"\b2cl.csv");
                File.Delete(FilePath + @"\b2cs.csv");
                File.Delete(FilePath + @"\cdnr.csv");
                File.Delete(FilePath + @"\cdnur.csv");
            }
            catch (Exception)
            { }

            // Each builder reads the database on its own and fills its own list. All of them must
            // finish before the HTML below reads those lists.
            B2BReport(from, upto);
            B2CLReport(from, upto);
            B2CSReport(from, upto);
            CDNRReport(from, upto);
            CDNURReport(from, upto);

            // The template is filled by plain Replace calls, and each placeholder is replaced
            // wherever it occurs.
            string content = Resources.gstr_1.ToString();
            // The profile's state is read again from the database through Select and
            // States.GetData, not from the cached states list.
            States state = States.GetData(Database.Select(new States { Id = profile.StateId }).FirstOrDefault());
            content = content.Replace("{{PATH}}", ReportHelpers.GetPath());
            content = content.Replace("{{COMPANY}}", profile.Name);
            content = content.Replace("{{ADDRESS}}", profile.Address);
            content = content.Replace("{{CITY}}", profile.City);
            content = content.Replace("{{PIN}}", profile.Pincode);
            content = content.Replace("{{STATE}}", state.Name);
            content = content.Replace("{{PHONE}}", profile.Phone);
            content = content.Replace("{{FAX}}", profile.Fax);
            content = content.Replace("{{MOBILE}}", profile.Mobile);
            content = content.Replace("{{EMAIL}}", profile.Email);
            content = content.Replace("{{WEBSITE}}", profile.Website);
            content = content.Replace("{{STATECODE}}", state.Code);
            content = content.Replace("{{GSTIN}}", profile.GSTin);

            // Header dates use dd-MM-yyyy, while the table rows use dd-MMM-yyyy.
            content = content.Replace("{{FROM}}", from.ToString("dd-MM-yyyy"));
            content = content.Replace("{{UPTO}}", upto.ToString("dd-MM-yyyy"));

            // Each section becomes an outer table row holding its own table. An empty list gives
            // an empty string, so the section's placeholder simply disappears from the page.
            string B2B = "";
            if (b2bEntries.Count > 0)
            {
                B2B = "<tr><td class='c'><br/><br/><h2 class='b'>B2B Invoices</h2><br/><table cellspacing='0' class='fit'>";
                // Argument {0} is always an empty string, so each header and row starts directly
                // with its tr tag.
                B2B += string.Format("{0}<tr class='header b c'><td>{1}</td><td>{2}</td><td>{3}</td><td>{4}</td><td>{5}</td><td>{6}</td><td>{7}</td><td>{8}</td><td>{9}</td><td>{10}</td><td>{11}</td></tr>", "", "GSTIN/UIN of Recipient", "Invoice Number", "Invoice Date", "Invoice Value", "Place Of Supply", "Reverse Charge", "Invoice Type", "E-Commerce GSTIN", "Rate", "Taxable Value", "Cess Amount");
                foreach (var entry in b2bEntries)
                {
                    // Values are inserted into the cells as they are, with no HTML encoding.
                    B2B += string.Format("{0}<tr class='detail'><td>{1}</td><td>{2}</td><td>{3}</td><td>{4}</td><td>{5}</td><td>{6}</td><td>{7}</td><td>{8}</td><td>{9}</td><td>{10}</td><td>{11}</td></tr>", "", entry.GSTin, entry.InvoiceNo, entry.InvoiceDate.ToString("dd-MMM-yyyy"), entry.InvoiceValue.ToString("0.00"), entry.PlaceOfSupply, entry.ReverseCharge ? "Y" : "N", entry.InvoiceType, entry.EComGSTin, entry.TaxRate.ToString("0.00"), entry.TaxableValue.ToString("0.00"), entry.CessAmount.ToString("0.00"));
                }
                B2B += "</table></td></tr>";
            }

            string B2CL = "";
            if (b2clEntries.Count > 0)
            {
                B2CL = "<tr><td class='c'><br/><br/><h2 class='b'>B2CL Invoices</h2><br/><table cellspacing='0' class='fit'>";
                B2CL += string.Format("{0}<tr class='header b c'><td>{1}</td><td>{2}</td><td>{3}</td><td>{4}</td><td>{5}</td><td>{6}</td><td>{7}</td><td>{8}</td></tr>", "", "Invoice Number", "Invoice Date", "Invoice Value", "Place Of Supply", "Rate", "Taxable Value", "Cess Amount", "E-Commerce GSTIN");
                foreach (var entry in b2clEntries)
                {
                    B2CL += string.Format("{0}<tr class='detail'><td>{1}</td><td>{2}</td><td>{3}</td><td>{4}</td><td>{5}</td><td>{6}</td><td>{7}</td><td>{8}</td></tr>", "", entry.InvoiceNo, entry.InvoiceDate.ToString("dd-MMM-yyyy"), entry.InvoiceValue.ToString("0.00"), entry.PlaceOfSupply, entry.TaxRate.ToString("0.00"), entry.TaxableValue.ToString("0.00"), entry.CessAmount.ToString("0.00"), entry.EComGSTin);
                }
                B2CL += "</table></td></tr>";
            }

            string B2CS = "";
            if (b2csEntries.Count > 0)
            {
                B2CS = "<tr><td class='c'><br/><br/><h2 class='b'>B2CS Invoices</h2><br/><table cellspacing='0' class='fit'>";
                // E-Commerce GSTIN is the last column here, while in the B2B table it comes before
                // the rate.
                B2CS += string.Format("{0}<tr class='header b c'><td>{1}</td><td>{2}</td><td>{3}</td><td>{4}</td><td>{5}</td><td>{6}</td></tr>", "", "Type", "Place of Supply", "Rate", "Taxable Value", "Cess Amount", "E-Commerce GSTIN");
                foreach (var entry in b2csEntries)
                {
                    // These are the merged rows, so each line is a total for one rate and place of
                    // supply, not an invoice.
                    B2CS += string.Format("{0}<tr class='detail'><td>{1}</td><td>{2}</td><td>{3}</td><td>{4}</td><td>{5}</td><td>{6}</td></tr>", "", entry.Type, entry.PlaceOfSupply, entry.TaxRate.ToString("0.00"), entry.TaxableValue.ToString("0.00"), entry.CessAmount.ToString("0.00"), entry.EComGSTin);
                }
                B2CS += "</table></td></tr>";
            }

            string CDNR = "";
            if (cdnrEntries.Count > 0)
            {
                CDNR = "<tr><td class='c'><br/><br/><h2 class='b'>CDNR Details</h2><br/><table cellspacing='0' class='fit'>";
                CDNR += string.Format("{0}<tr class='header b c'><td>{1}</td><td>{2}</td><td>{3}</td><td>{4}</td><td>{5}</td><td>{6}</td><td>{7}</td><td>{8}</td><td>{9}</td><td>{10}</td><td>{11}</td><td>{12}</td><td>{13}</td></tr>", "", "GSTIN/UIN of Recipient", "Invoice/Advance Receipt Number", "Invoice/Advance Receipt Date", "Note/Refund Voucher Number", "Note/Refund Voucher Date", "Document Type", "Reason for Issuing Document", "Place Of Supply", "Note/Refund Voucher Value", "Rate", "Taxable Value", "Cess Amount", "Pre GST");
                foreach (var entry in cdnrEntries)
                {
                    // Column order matches the header above, with invoice fields before voucher
                    // fields.
                    CDNR += string.Format("{0}<tr class='detail'><td>{1}</td><td>{2}</td><td>{3}</td><td>{4}</td><td>{5}</td><td>{6}</td><td>{7}</td><td>{8}</td><td>{9}</td><td>{10}</td><td>{11}</td><td>{12}</td><td>{13}</td></tr>", "", entry.GSTin, entry.InvoiceNo, entry.InvoiceDate.ToString("dd-MMM-yyyy"), entry.VoucherNo, entry.VoucherDate.ToString("dd-MMM-yyyy"), entry.DocumentType, entry.ReasonForIssuing, entry.PlaceOfSupply, entry.VoucherValue.ToString("0.00"), entry.TaxRate.ToString("0.00"), entry.TaxableValue.ToString("0.00"), entry.CessAmount.ToString("0.00"), entry.PreGST ? "Y" : "N");
                }
                CDNR += "</table></td></tr>";
            }

            string CDNUR = "";
            if (cdnurEntries.Count > 0)
            {
                CDNUR = "<tr><td class='c'><br/><br/><h2 class='b'>CDNUR Details</h2><br/><table cellspacing='0' class='fit'>";
                // This table puts the voucher number and date before the invoice ones, the reverse
                // of the CDNR table.
                CDNUR += string.Format("{0}<tr class='header b c'><td>{1}</td><td>{2}</td><td>{3}</td><td>{4}</td><td>{5}</td><td>{6}</td><td>{7}</td><td>{8}</td><td>{9}</td><td>{10}</td><td>{11}</td><td>{12}</td><td>{13}</td></tr>", "", "UR Type", "Note/Refund Voucher Number", "Note/Refund Voucher Date", "Document Type", "Invoice/Advance Receipt Number", "Invoice/Advance Receipt Date", "Reason for Issuing Document", "Place Of Supply", "Note/Refund Voucher Value", "Rate", "Taxable Value", "Cess Amount", "Pre GST");
                foreach (var entry in cdnurEntries)
                {
                    CDNUR += string.Format("{0}<tr class='detail'><td>{1}</td><td>{2}</td><td>{3}</td><td>{4}</td><td>{5}</td><td>{6}</td><td>{7}</td><td>{8}</td><td>{9}</td><td>{10}</td><td>{11}</td><td>{12}</td><td>{13}</td></tr>", "", entry.URType, entry.VoucherNo, entry.VoucherDate.ToString("dd-MMM-yyyy"), entry.DocumentType, entry.InvoiceNo, entry.InvoiceDate.ToString("dd-MMM-yyyy"), entry.ReasonForIssuing, entry.PlaceOfSupply, entry.VoucherValue.ToString("0.00"), entry.TaxRate.ToString("0.00"), entry.TaxableValue.ToString("0.00"), entry.CessAmount.ToString("0.00"), entry.PreGST ? "Y" : "N");
                }
                CDNUR += "</table></td></tr>";
            }

            // The section tables go in after all the header fields. The caller receives only the
            // HTML, and the CSV files stay on disk.
            content = content.Replace("{{B2B}}", B2B);
            content = content.Replace("{{B2CL}}", B2CL);
            content = content.Replace("{{B2CS}}", B2CS);
            content = content.Replace("{{CDNR}}", CDNR);
            content = content.Replace("{{CDNUR}}", CDNUR);

            return content;
        }
    }
}

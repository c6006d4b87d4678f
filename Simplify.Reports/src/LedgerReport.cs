/*
 * Builds an HTML ledger statement for one ledger over a date range by filling {{...}} placeholders
 * in the ledger resource template. ReportHelpers takes the text between <repeat> and </repeat> as
 * a row template and returns the rest as the page body. The header is filled from the first
 * PROFILE row and its state. The opening balance is rolled forward through earlier transactions,
 * and one row is added per transaction in the range, carrying a running Dr/Cr balance. Totals go
 * into the page, and the rows are inserted at the <BASEREPEAT> marker.
 */
using Simplify.Core;
using Simplify.Core.DataHelpers;
using Simplify.Core.Models;
using System;
using System.Linq;
using System.Text;

namespace Simplify.Reports
{
    public class LedgerReport
    {
        /// <summary>
        /// Returns either the filled HTML or a plain not-found sentence. Both bounds are inclusive
        /// and compared with full timestamps, so an upto at midnight leaves out entries later that
        /// day.
        /// </summary>
        public static string Prepare(int LedgerId, DateTime from, DateTime upto)
        {
            string pagestr = Resources.ledger.ToString();
            string baseReport = ReportHelpers.GetBase(pagestr, "<repeat>", "</repeat>", ""); // Base
            string repeatReport = ReportHelpers.GetString(pagestr, "<repeat>", "</repeat>");
            // The full ledger list is kept so the loop can look up each counterpart ledger's name.
            var ledgers = Ledgers.GetList();
            Ledgers objledger = ledgers.Where(a => a.Id == LedgerId).FirstOrDefault();
            if (objledger == null)
            {
                return "Ledger you are looking can't be found.";
            }
            decimal Opening = objledger.OpeningBalance;
            Profile prof = Database.Result<Profile>(Database.Query("SELECT TOP 1 * FROM PROFILE")).FirstOrDefault();
            States objState = States.GetData(Database.Select(new States { Id = prof.StateId }).FirstOrDefault());
            baseReport = baseReport.Replace("{{PATH}}", ReportHelpers.GetPath());
            baseReport = baseReport.Replace("{{COMPANY}}", prof.Name);
            baseReport = baseReport.Replace("{{ADDRESS}}", prof.Address);
            baseReport = baseReport.Replace("{{CITY}}", prof.City);
            baseReport = baseReport.Replace("{{PIN}}", prof.Pincode);
            baseReport = baseReport.Replace("{{STATE}}", objState.Name);
            baseReport = baseReport.Replace("{{PHONE}}", prof.Phone);
            baseReport = baseReport.Replace("{{FAX}}", prof.Fax);
            baseReport = baseReport.Replace("{{MOBILE}}", prof.Mobile);
            baseReport = baseReport.Replace("{{EMAIL}}", prof.Email);
            baseReport = baseReport.Replace("{{WEBSITE}}", prof.Website);
            baseReport = baseReport.Replace("{{STATECODE}}", objState.Code);
            baseReport = baseReport.Replace("{{GSTIN}}", prof.GSTin);
            baseReport = baseReport.Replace("{{LEDGERNAME}}", objledger.Name.ToString());
            baseReport = baseReport.Replace("{{FROM}}", from.ToString("dd-MM-yyyy"));
            baseReport = baseReport.Replace("{{UPTO}}", upto.ToString("dd-MM-yyyy"));
            // Only Status 1 entries with this ledger on either side are used. They are sorted by
            // date so the running balance builds in order and same-day rows sit together.
            var trans = Database.GetList<Transactions>().Where(a => a.Status == 1 && (a.Debit == LedgerId || a.Credit == LedgerId)).OrderBy(a => a.TransactionDate).ToList();
            // Debits before from raise the balance and credits lower it. For example, opening 1000
            // with prior debits 300 and credits 500 gives 800 Dr.
            var opdr = trans.Where(a => a.Debit == LedgerId && a.TransactionDate < from).Sum(a => a.Amount);
            var opcr = trans.Where(a => a.Credit == LedgerId && a.TransactionDate < from).Sum(a => a.Amount);
            if (opdr != 0)
            {
                Opening += opdr;
            }

            if (opcr != 0)
            {
                Opening -= opcr;
            }

            string ReportStr = "";
            decimal Total = 0;
            decimal TotalDA = 0;
            decimal TotalCA = 0;
            // The opening row is dated from and seeds Total, so later rows continue from it. A
            // zero opening shows no row.
            if (Opening != 0)
            {
                string report = repeatReport;
                report = report.Replace("{{DATE}}", from.ToString("dd-MM-yyyy"));
                report = report.Replace("{{VNO}}", "");
                report = report.Replace("{{VTYPE}}", "");
                report = report.Replace("{{VTYPENO}}", "");
                report = report.Replace("{{ANAME}}", "Opening Balance");
                report = report.Replace("{{CA}}", "");
                report = report.Replace("{{DA}}", "");
                Total += Opening;
                report = report.Replace("{{REMARKS}}", "");
                report = report.Replace("{{BA}}", Math.Abs(Total).ToString("N2"));
                report = report.Replace("{{DC}}", Total > 0 ? "Dr" : (Total < 0 ? "Cr" : ""));
                ReportStr += report;
            }
            var data1 = trans.Where(a => a.TransactionDate >= from && a.TransactionDate <= upto).ToList();
            string PrevDate = "";
            string PrevTypeno = "";
            foreach (var d in data1)
            {
                string report = repeatReport;
                // The date appears once per run of same-day rows, as a link to the day book
                // covering that whole day.
                if (PrevDate == d.TransactionDate.ToString("dd-MM-yyyy"))
                {
                    report = report.Replace("{{DATE}}", "");
                }
                else
                {
                    PrevDate = d.TransactionDate.ToString("dd-MM-yyyy");
                    string link = "<a href='#DayBookReport?from=" + d.TransactionDate.ToString("yyyy-MM-dd 00:00:00") + "&upto=" + d.TransactionDate.ToString("yyyy-MM-dd 23:59:59") + "'>" + PrevDate + "</a>";
                    report = report.Replace("{{DATE}}", link);
                }

                // The voucher label is the print-type name plus its number. It is blanked when it
                // repeats the row above, as with a voucher that has several lines.
                var typeno = ((TransactionTypeForPrint)d.Type).ToString() + "-" + d.TransactionNo.ToString();
                if (PrevTypeno == typeno)
                {
                    report = report.Replace("{{VTYPENO}}", "");
                }
                else
                {
                    report = report.Replace("{{VTYPENO}}", typeno);
                    PrevTypeno = typeno;
                }

                var db = d.Debit;
                var cr = d.Credit;
                // If both sides are this ledger, only this debit branch runs. The counterpart link
                // passes from and upto through the culture-dependent default DateTime format.
                if (db == LedgerId)
                {
                    string lno = $"<a href='#LedgerReport?id={d.Credit}&from={from}&upto={upto}'>" + ledgers.Where(a => a.Id == d.Credit).FirstOrDefault().Name + "</a>";
                    report = report.Replace("{{ANAME}}", "To " + lno);
                    report = report.Replace("{{CA}}", "");
                    report = report.Replace("{{DA}}", d.Amount.ToString("N2"));
                    Total += d.Amount;
                    TotalDA += d.Amount;
                }
                else if (cr == LedgerId)
                {
                    // Credit side: the counterpart is the debit ledger, shown with "By", and the
                    // amount lowers Total.
                    string lno = $"<a href='#LedgerReport?id={d.Debit}&from={from}&upto={upto}'>" + ledgers.Where(a => a.Id == d.Debit).FirstOrDefault().Name + "</a>";
                    report = report.Replace("{{ANAME}}", "By " + lno);
                    report = report.Replace("{{DA}}", "");
                    report = report.Replace("{{CA}}", d.Amount.ToString("N2"));
                    Total -= d.Amount;
                    TotalCA += d.Amount;
                }

                report = report.Replace("{{REMARKS}}", d.ReferenceNo != "" ? "Ref: <b>" + d.ReferenceNo + "</b>, " + d.Remarks : d.Remarks);
                // The balance prints as an absolute value with a side. For example, Total −250
                // gives "250.00" and "Cr", and zero gives no side.
                report = report.Replace("{{BA}}", Math.Abs(Total).ToString("N2"));
                report = report.Replace("{{DC}}", Total > 0 ? "Dr" : (Total < 0 ? "Cr" : ""));
                ReportStr += report;
            }

            // The period totals leave out the opening balance, while TBA includes it. JDA and JCA
            // round to whole numbers.
            baseReport = baseReport.Replace("{{JDA}}", TotalDA.ToString("0"));
            baseReport = baseReport.Replace("{{JCA}}", TotalCA.ToString("0"));
            baseReport = baseReport.Replace("{{TDA}}", TotalDA.ToString("N2"));
            baseReport = baseReport.Replace("{{TCA}}", TotalCA.ToString("N2"));
            baseReport = baseReport.Replace("{{TBA}}", Math.Abs(Total).ToString("N2"));
            baseReport = baseReport.Replace("{{TDC}}", Total > 0 ? "Dr" : (Total < 0 ? "Cr" : ""));
            // Rows are joined in transaction order and placed at the marker in one step.
            return baseReport.Replace("<BASEREPEAT>", ReportStr);
        }
    }
}

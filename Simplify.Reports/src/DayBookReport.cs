/*
 * Builds the day book as HTML from a template resource. The part of the template outside the
 * <repeat> tags gets the company header and the period. The part inside is copied once per posted
 * transaction and spliced in at <BASEREPEAT>. Company and state come from the first PROFILE row
 * and its state record, ledger names come from the full ledger list, and transactions come from a
 * filtered, sorted read of all transactions.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using Simplify.Core;
using Simplify.Core.DataHelpers;
using Simplify.Core.Models;

namespace Simplify.Reports
{
    public class DayBookReport
    {
        public string Prepare(DateTime from, DateTime upto)
        {
            string html = Resources.daybook.ToString();
            // GetBase and GetString split the template at the <repeat> tags: the outer part
            // becomes the page and the inner part becomes the row copied for each transaction.
            string baseRepeat = ReportHelpers.GetBase(html, "<repeat>", "</repeat>");
            string repeat = ReportHelpers.GetString(html, "<repeat>", "</repeat>");
            // Loaded once so that every row can resolve its debit and credit ledger names by Id
            // without another query.
            var ledgers = Ledgers.GetList();

            Profile company = Database.Result<Profile>(Database.Query("SELECT TOP 1 * FROM PROFILE")).FirstOrDefault();
            var state = States.GetData(Database.Select(new States { Id = company.StateId }).FirstOrDefault());
            baseRepeat = baseRepeat.Replace("{{PATH}}", ReportHelpers.GetPath());
            //Column 1
            baseRepeat = baseRepeat.Replace("{{COMPANY}}", company.Name);
            baseRepeat = baseRepeat.Replace("{{ADDRESS}}", company.Address);
            baseRepeat = baseRepeat.Replace("{{CITY}}", company.City);
            baseRepeat = baseRepeat.Replace("{{PIN}}", company.Pincode);
            baseRepeat = baseRepeat.Replace("{{STATE}}", state.Name);
            //Column 2
            baseRepeat = baseRepeat.Replace("{{PHONE}}", company.Phone);
            baseRepeat = baseRepeat.Replace("{{FAX}}", company.Fax);
            baseRepeat = baseRepeat.Replace("{{MOBILE}}", company.Mobile);
            //Column 3
            baseRepeat = baseRepeat.Replace("{{EMAIL}}", company.Email);
            baseRepeat = baseRepeat.Replace("{{WEBSITE}}", company.Website);
            baseRepeat = baseRepeat.Replace("{{STATECODE}}", state.Code);
            baseRepeat = baseRepeat.Replace("{{GSTIN}}", company.GSTin);

            baseRepeat = baseRepeat.Replace("{{FROM}}", from.ToString("dd-MM-yyyy"));
            baseRepeat = baseRepeat.Replace("{{UPTO}}", upto.ToString("dd-MM-yyyy"));

            string resultRepeat = "";
            decimal totalDebit = 0;
            decimal totalCredit = 0;
            // Only transactions with Status 1 inside the inclusive from–upto range are listed,
            // ordered by date and then by number. This order matters because the blanking of
            // repeated dates and voucher labels below compares each row only with the one before
            // it.
            var data = Database.GetList<Simplify.Core.Models.Transactions>().Where(a => a.TransactionDate >= from && a.TransactionDate <= upto && a.Status == 1).OrderBy(a => a.TransactionDate).ThenBy(a => a.TransactionNo).ToList();
            string lastDate = "";
            string lastVtype = "";
            foreach (var t in data)
            {
                string temp = repeat;
                // A date already shown on the previous row is left blank, so a day's entries
                // appear under a single date.
                if (lastDate == t.TransactionDate.ToString("dd-MM-yyyy"))
                {
                    temp = temp.Replace("{{DATE}}", "");
                }
                else
                {
                    lastDate = t.TransactionDate.ToString("dd-MM-yyyy");
                    temp = temp.Replace("{{DATE}}", t.TransactionDate.ToString("dd-MM-yyyy"));
                }
                // The voucher label joins the type's enum name, a hyphen and the transaction
                // number. Consecutive rows with the same label show it only once.
                string vtno = ((TransactionTypeForPrint)t.Type).ToString() + "-" + t.TransactionNo.ToString();
                if (lastVtype == vtno)
                {
                    temp = temp.Replace("{{VTYPENO}}", "");
                }
                else
                {
                    temp = temp.Replace("{{VTYPENO}}", vtno);
                    lastVtype = vtno;
                }
                // Each ledger name links to the ledger report for the same period. The dates in
                // the link use default DateTime formatting, not the dd-MM-yyyy form used in the
                // header.
                string dr = string.Format("<a href='#LedgerReport?id={0}&from={1}&upto={2}'>{3}</a>", t.Debit, from, upto, ledgers.Where(a => a.Id == t.Debit).FirstOrDefault().Name);
                string cr = string.Format("<a href='#LedgerReport?id={0}&from={1}&upto={2}'>{3}</a>", t.Credit, from, upto, ledgers.Where(a => a.Id == t.Credit).FirstOrDefault().Name);
                temp = temp.Replace("{{DEBIT}}", "Dr. " + dr);
                temp = temp.Replace("{{CREDIT}}", "Cr. " + cr);
                temp = temp.Replace("{{AMT}}", t.Amount.ToString("N2"));
                temp = temp.Replace("{{REFNO}}", t.ReferenceNo);
                temp = temp.Replace("{{REMARKS}}", t.Remarks);
                totalDebit += t.Amount;
                totalCredit += t.Amount;
                resultRepeat += temp;
            }
            // Each row carries one amount that counts on both sides, so the sum of Amount over all
            // rows is the single total written to {{TAMT}}.
            baseRepeat = baseRepeat.Replace("{{TAMT}}", totalDebit.ToString("N2"));

            return baseRepeat.Replace("<BASEREPEAT>", resultRepeat);
        }
    }
}

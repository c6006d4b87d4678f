/*
 * Builds two HTML reports from templates. Each fills the header placeholders from the first
 * PROFILE row and its state, then repeats a row template once per entry. PrepareTB lists an
 * opening stock line and the group balances for the period, drops zero balances, and adds a
 * highlighted difference row when the debit and credit columns disagree. PrepareGSR lists the
 * ledgers of one group with opening balance, debit and credit movements and closing balance, each
 * linking to the ledger report. Throughout, positive balances fall in the debit column and
 * negative ones in the credit column.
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
    public class TrialBalanceReport
    {
        public string PrepareTB(DateTime from, DateTime upto)
        {
            string html = Resources.trialbalance.ToString();
            string baseRepeat = ReportHelpers.GetBase(html, "<repeat>", "</repeat>");
            string repeat = ReportHelpers.GetString(html, "<repeat>", "</repeat>");

            // A PROFILE row must exist, because its fields and StateId are read directly.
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

            // Groups whose name contains profit & loss, in any letter case, are left out; the rest
            // are listed in name order.
            var groups = (from a in BalanceViewModel.GetGroupBalances(@from, upto) where !a.GroupName.ToLower().Contains("profit & loss") orderby a.GroupName select a);
            var allLedgers = BalanceViewModel.GetLedgerBalances(from, upto, 0).ToList();

            // Only the first ledger whose name contains opening stock, in any letter case, is
            // consulted.
            var opening = allLedgers.Where(a => a.LedgerName.ToLower().Contains("opening stock")).FirstOrDefault();

            decimal os = 0;
            if (opening != null)
            {
                os = opening.Balance;
            }
            // A booked opening stock balance wins; otherwise the stock valuation at from is
            // listed, as in the profit and loss statement.
            LedgerBalance openingStock = new LedgerBalance
            {
                Id = -1,
                LedgerName = "Opening Stock",
                CreditAmount = 0,
                DebitAmount = os != 0 ? os : ClosingStockReport.ClosingStockBalances(from, from).Sum(a => a.StockValue),
                GroupId = -1,
                GroupName = "Opening Stock",
                OpeningBalance = 0
            };
            // os is reset to the figure actually chosen, booked or valued, because the row's side
            // and amount below are taken from it.
            os = openingStock.DebitAmount;
            int counter = 0;
            {
                // No stock row appears when both the booked balance and the valuation are zero.
                if (os != 0)
                {
                    // When shown, the opening stock row always takes serial number 1.
                    string temp = repeat;
                    counter++;
                    string msg = "Opening Stock";
                    temp = temp.Replace("{{SNO}}", counter.ToString());
                    temp = temp.Replace("{{GROUPS}}", msg);
                    // A positive stock figure goes in the debit column. A negative one goes in the
                    // credit column as its absolute value.
                    if (os > 0)
                    {
                        temp = temp.Replace("{{DB}}", Math.Abs(os).ToString("N2"));
                        temp = temp.Replace("{{CB}}", "-");
                        totalDebit += Math.Abs(os);
                    }
                    else
                    {
                        temp = temp.Replace("{{DB}}", "-");
                        temp = temp.Replace("{{CB}}", Math.Abs(os).ToString("N2"));
                        totalCredit += Math.Abs(os);
                    }
                    temp = temp.Replace("{{SPECIALCLASS}}", "");
                    resultRepeat += temp;
                }
            }

            foreach (var b in groups)
            {
                string temp = repeat;
                counter++;
                // Each group row links to the group summary report by group Id for the same
                // period.
                string msg = string.Format("<a href='#GroupSummaryReport?id={0}&from={1}&upto={2}'>{3}</a>", b.GroupId, from, upto, b.GroupName);
                temp = temp.Replace("{{SNO}}", counter.ToString());
                temp = temp.Replace("{{GROUPS}}", msg);
                // A zero balance reaches the credit branch, where it adds nothing. The row is then
                // dropped and counter wound back, so the serial numbers stay consecutive.
                if (b.Balance > 0)
                {
                    temp = temp.Replace("{{DB}}", Math.Abs(b.Balance).ToString("N2"));
                    temp = temp.Replace("{{CB}}", "-");
                    totalDebit += Math.Abs(b.Balance);
                }
                else
                {
                    temp = temp.Replace("{{DB}}", "-");
                    temp = temp.Replace("{{CB}}", Math.Abs(b.Balance).ToString("N2"));
                    totalCredit += Math.Abs(b.Balance);
                }
                if (b.Balance == 0)
                {
                    counter--;
                }
                else
                {
                    temp = temp.Replace("{{SPECIALCLASS}}", "");
                    resultRepeat += temp;
                }
            }
            decimal finalbal = 0;
            // The difference goes on the lighter side so that both columns balance, and both
            // totals show the larger side. For example, debits of 1,000.00 and credits of 1,200.00
            // give a red row of 200.00 under debit, with 1,200.00 in {{TDB}} and {{TCB}}. The row
            // has no serial number.
            if (totalDebit != totalCredit)
            {
                string temp = repeat;
                counter++;
                temp = temp.Replace("{{SPECIALCLASS}}", "redText");
                temp = temp.Replace("{{SNO}}", "");
                temp = temp.Replace("{{GROUPS}}", "Difference in balance");
                if (totalCredit > totalDebit)
                {
                    finalbal = totalCredit;
                    temp = temp.Replace("{{DB}}", Math.Abs(totalCredit - totalDebit).ToString("N2"));
                    temp = temp.Replace("{{CB}}", "-");
                }
                else
                {
                    finalbal = totalDebit;
                    temp = temp.Replace("{{DB}}", "-");
                    temp = temp.Replace("{{CB}}", Math.Abs(totalDebit - totalCredit).ToString("N2"));
                }
                resultRepeat += temp;
            }
            else
            {
                // When the columns are balanced the two totals are equal, so either one can be
                // shown.
                finalbal = totalCredit;
            }

            baseRepeat = baseRepeat.Replace("{{TDB}}", finalbal.ToString("N2"));
            baseRepeat = baseRepeat.Replace("{{TCB}}", finalbal.ToString("N2"));

            return baseRepeat.Replace("<BASEREPEAT>", resultRepeat);
        }
        /// <summary>
        /// Renders the summary for one group, whose name goes into {{FILTERVALUE}}. GroupId must be
        /// in the group list, since First throws when no group matches.
        /// </summary>
        public string PrepareGSR(int GroupId, DateTime from, DateTime upto)
        {
            string html = Resources.groupsummary.ToString();
            string baseRepeat = ReportHelpers.GetBase(html, "<repeat>", "</repeat>");
            string repeat = ReportHelpers.GetString(html, "<repeat>", "</repeat>");

            string group = Groups.GetList().First(a => a.Id == GroupId).Name;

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

            //report variable
            baseRepeat = baseRepeat.Replace("{{FILTERVALUE}}", group);
            baseRepeat = baseRepeat.Replace("{{FROM}}", from.ToString("dd-MM-yyyy"));
            baseRepeat = baseRepeat.Replace("{{UPTO}}", upto.ToString("dd-MM-yyyy"));

            string resultRepeat = "";

            decimal totalDebit = 0;
            decimal totalCredit = 0;

            // Balances are limited to GroupId and sorted by ledger name.
            var ledgerBalances = BalanceViewModel.GetLedgerBalances(from, upto, GroupId).OrderBy(a => a.LedgerName);
            int counter = 0;
            foreach (var b in ledgerBalances)
            {
                string temp = repeat;
                counter++;
                string msg = string.Format("<a href='#LedgerReport?id={0}&from={1}&upto={2}'>{3}</a>", b.Id, from, upto, b.LedgerName);
                temp = temp.Replace("{{SNO}}", counter.ToString());
                temp = temp.Replace("{{GROUPS}}", msg);
                // The opening balance shows - when it is zero; otherwise it shows its absolute
                // value with Dr when positive or Cr when negative. The movement columns show -
                // when zero.
                temp = temp.Replace("{{OB}}", b.OpeningBalance == 0 ? "-" : b.OpeningBalance < 0 ? Math.Abs(b.OpeningBalance).ToString("N2") + " Cr" : Math.Abs(b.OpeningBalance).ToString("N2") + " Dr");
                temp = temp.Replace("{{DS}}", b.DebitAmount == 0 ? "-" : Math.Abs(b.DebitAmount).ToString("N2"));
                temp = temp.Replace("{{CS}}", b.CreditAmount == 0 ? "-" : Math.Abs(b.CreditAmount).ToString("N2"));
                if (b.Balance > 0)
                {
                    temp = temp.Replace("{{DB}}", Math.Abs(b.Balance).ToString("N2"));
                    temp = temp.Replace("{{CB}}", "-");
                    totalDebit += Math.Abs(b.Balance);
                }
                else
                {
                    temp = temp.Replace("{{DB}}", "-");
                    temp = temp.Replace("{{CB}}", Math.Abs(b.Balance).ToString("N2"));
                    totalCredit += Math.Abs(b.Balance);
                }

                // As in PrepareTB, a ledger whose closing balance is zero is left out even if it
                // had movements, and its serial number is reused.
                if (b.Balance == 0)
                {
                    counter--;
                }
                else
                {
                    resultRepeat += temp;
                }
            }
            // Unlike PrepareTB, the totals are printed as summed with no difference row, so the
            // two can differ.
            baseRepeat = baseRepeat.Replace("{{TDB}}", totalDebit.ToString("N2"));
            baseRepeat = baseRepeat.Replace("{{TCB}}", totalCredit.ToString("N2"));

            return baseRepeat.Replace("<BASEREPEAT>", resultRepeat);
        }
    }
}

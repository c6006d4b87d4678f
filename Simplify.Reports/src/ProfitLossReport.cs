/*
 * Produces the profit and loss statement as HTML from a template. Ledgers with positive balances
 * go in the left column pair ({{1}}, {{2}}) and those with negative balances in the right pair
 * ({{3}}, {{4}}). The ledgers are period balances limited to groups whose Type lies from 3 to 8,
 * framed by synthetic Opening Stock and Closing Stock rows. The left side is written first, and
 * each row keeps numbered markers that the second pass fills with right-hand entries, so both
 * sides share rows. A final row states the net profit or loss, and both totals show the larger
 * side.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Simplify.Core;
using Simplify.Core.DataHelpers;
using Simplify.Core.Models;

namespace Simplify.Reports
{
    public class ProfitLossReport
    {
        public string Prepare(DateTime from, DateTime upto)
        {
            string html = Resources.profitloss.ToString();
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
            string finalRepeat = "";

            int counter = 0;
            decimal totalDebit = 0;
            decimal totalCredit = 0;

            // Groups come back sorted by name, but the collected ledgers are re-sorted by ledger
            // name further down, so this order only decides which ledgers are gathered.
            var groups = Database.Result<Groups>(Database.Query(@"SELECT * FROM Groups WHERE Type>=3 AND Type<=8 ORDER BY Name"));

            var allLedgers = BalanceViewModel.GetLedgerBalances(from, upto, 0).ToList();
            #region
            List<LedgerBalance> allUnders = new List<LedgerBalance>();
            foreach (var item in groups)
            {
                allUnders.AddRange(allLedgers.Where(a => a.GroupId ==item.Id));
            }
            #endregion
            
            // The first ledger whose name contains opening stock or closing stock, in any letter
            // case, supplies the booked stock figure.
            var opening = allLedgers.Where(a => a.LedgerName.ToLower().Contains("opening stock")).FirstOrDefault();
            var closing = allLedgers.Where(a => a.LedgerName.ToLower().Contains("closing stock")).FirstOrDefault();
            decimal os = 0, cs = 0;
            if (opening != null)
            {
                os = opening.Balance;
            }
            if (closing != null)
            {
                cs = closing.Balance;
            }
            // Ids -1 and -2 mark the synthetic stock rows. A nonzero booked balance is used as it
            // is; otherwise stock is valued at from for the opening row and at upto for the
            // closing row.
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
            LedgerBalance closingStock = new LedgerBalance
            {
                Id = -2,
                LedgerName = "Closing Stock",
                DebitAmount = 0,
                CreditAmount = cs != 0 ? cs : ClosingStockReport.ClosingStockBalances(from, upto).Sum(a => a.StockValue),
                GroupId = -2,
                GroupName = "Closing Stock",
                OpeningBalance = 0
            };
            // The stock rows are also added to allLedgers because both passes below look up every
            // row there by Id. Opening stock is then put first and closing stock last around the
            // name-sorted ledgers.
            allLedgers.Add(openingStock);
            allLedgers.Add(closingStock);
            allUnders = allUnders.OrderBy(a=>a.LedgerName).ToList();
            allUnders.Insert(0, openingStock);
            allUnders.Add(closingStock);

            foreach (var l in allUnders)
            {
                var row = allLedgers.First(a => a.Id == l.Id);
                if (row != null)
                {
                    decimal b = row.Balance;
                    // Positive balances fill the left cells and add to totalCredit. Each row keeps
                    // {{3-n}} and {{4-n}} markers numbered by counter, so the second pass can
                    // place a right-hand entry into row n.
                    if (b != 0 && b > 0)
                    {
                        string temp = string.Format("<a href='#LedgerReport?id={0}&from={1}&upto={2}'>{3}</a>", l.Id, from, upto, l.LedgerName);
                        counter++;
                        resultRepeat = repeat;
                        resultRepeat = resultRepeat.Replace("{{1}}", temp);
                        resultRepeat = resultRepeat.Replace("{{2}}", b.ToString("N2"));
                        resultRepeat = resultRepeat.Replace("{{3}}", "{{3-" + counter.ToString() + "}}");
                        resultRepeat = resultRepeat.Replace("{{4}}", "{{4-" + counter.ToString() + "}}");
                        totalCredit += b;
                        finalRepeat += resultRepeat;
                    }
                }
            }
            int counter2 = 0;
            foreach (var l in allUnders)
            {
                decimal b = allLedgers.First(a => a.Id == l.Id).Balance;
                // Negative balances are numbered by counter2. While counter2 does not exceed
                // counter, each one replaces the markers of the left-hand row with the same
                // number, so the first negative pairs with the first positive, the second with the
                // second, and so on. Their absolute values add to totalDebit.
                if (b != 0 && b < 0)
                {
                    counter2++;
                    string temp = string.Format("<a href='#LedgerReport?id={0}&from={1}&upto={2}'>{3}</a>", l.Id, from, upto, l.LedgerName);
                    // Negative balances beyond the number of positive rows get a row of their own,
                    // with the left-hand cells empty, to carry the {{3-n}} and {{4-n}} markers.
                    if (counter2 > counter)
                        finalRepeat += repeat.Replace("{{1}}", "").Replace("{{2}}", "").Replace("{{3}}", "{{3-" + counter2.ToString() + "}}").Replace("{{4}}", "{{4-" + counter2.ToString() + "}}");
                    finalRepeat = finalRepeat.Replace("{{3-" + counter2.ToString() + "}}", temp);
                    finalRepeat = finalRepeat.Replace("{{4-" + counter2.ToString() + "}}", Math.Abs(b).ToString("N2"));
                    totalDebit += Math.Abs(b);
                }
            }
            // Left-hand rows with no right-hand partner still hold their markers, so this loop
            // blanks every remaining number from counter2 up to counter.
            for (int i = counter2; i <= counter; i++)
            {
                finalRepeat = finalRepeat.Replace("{{3-" + i.ToString() + "}}", "");
                finalRepeat = finalRepeat.Replace("{{4-" + i.ToString() + "}}", "");
            }

            // Both totals print the larger side. For example, left 500.00 and right 800.00 give
            // diff -300.00, a green Net Profit of 300.00 on the left, and 800.00 in both {{DB}}
            // and {{CB}}. A positive diff puts a red Net Loss on the right instead. No row is
            // added when the sides are equal.
            decimal finalbal = totalCredit>totalDebit?totalCredit:totalDebit;
            if( (totalCredit - totalDebit)!=0)
            {
                decimal diff = totalCredit - totalDebit;
                resultRepeat = repeat;
                // A negative diff means the right-hand total is larger, so the balancing figure
                // goes in the left cells.
                if(diff<0)
                {
                    resultRepeat = resultRepeat.Replace("{{1}}", "<p style='margin: 0; padding: 0; text-align: right'><i style='color: green'>Net Profit</i></p>");
                    resultRepeat = resultRepeat.Replace("{{2}}", "<i style='color: green'>" + Math.Abs(diff).ToString("N2") + "</i>");

                    resultRepeat = resultRepeat.Replace("{{3}}", "");
                    resultRepeat = resultRepeat.Replace("{{4}}", "");

                    totalDebit = totalCredit;
                }
                else
                {
                    resultRepeat = resultRepeat.Replace("{{1}}", "");
                    resultRepeat = resultRepeat.Replace("{{2}}", "");

                    resultRepeat = resultRepeat.Replace("{{3}}", "<p style='margin: 0; padding: 0; text-align: right'><i style='color: red'>Net Loss</i></p>");
                    resultRepeat = resultRepeat.Replace("{{4}}", "<i style='color: red'>" + Math.Abs(diff).ToString("N2") + "</i>");
                    totalCredit = totalDebit;
                }

                finalRepeat += resultRepeat;
            }
            baseRepeat = baseRepeat.Replace("{{DB}}", finalbal.ToString("N2"));
            baseRepeat = baseRepeat.Replace("{{CB}}", finalbal.ToString("N2"));

            // finalRepeat holds the paired rows and the net row, which replace the single
            // <BASEREPEAT> slot in the page.
            baseRepeat = baseRepeat.Replace("<BASEREPEAT>", finalRepeat);
            return baseRepeat.Replace("<BASEREPEAT>", repeat);
        }
    }
}

/*
 * Builds the balance sheet as an HTML page. BalanceViewModel reads ledger totals from the database
 * in three passes: debits in the period, credits in the period, then ledgers that carry only an
 * opening balance. It can also sum those totals per ledger group. BalanceSheetReport.Prepare fills
 * a template resource with company profile fields and puts credit-balance groups in the
 * {{1}}/{{2}} slots. Debit-balance groups and closing stock go in the {{3}}/{{4}} slots, and a net
 * profit or loss row is added so both columns show the same total.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Simplify.Core.DataHelpers;
using Simplify.Core.Models;

namespace Simplify.Reports
{
    /// <summary>
    /// Holds one ledger's totals. GetGroupBalances reuses it for group sums with Id 0 and an empty
    /// LedgerName, and Prepare uses Id and GroupId -2 for the closing stock row.
    /// </summary>
    public class LedgerBalance
    {
        public int Id { get; set; }
        public string LedgerName { get; set; }
        public int GroupId { get; set; }
        public string GroupName { get; set; }
        public decimal OpeningBalance { get; set; }
        public decimal DebitAmount { get; set; }
        public decimal CreditAmount { get; set; }
        public decimal Balance
        {
            get
            {
                // Positive means a debit balance and negative a credit balance, with the opening
                // balance counted on the debit side: opening 1000, debits 300 and credits 450 give
                // 850.
                return OpeningBalance + (DebitAmount - CreditAmount);
            }
        }
    }

    public static class BalanceViewModel
    {
        /// <summary>
        /// Builds one entry per ledger by merging three queries into a list searched by Id. GroupId
        /// 0 means all groups, and any positive value restricts every query to that group. Debit
        /// and credit sums cover transactions dated from the start of from up to 23:59:59 of upto.
        /// </summary>
        public static IEnumerable<LedgerBalance> GetLedgerBalances(DateTime from, DateTime upto, int GroupId = 0)
        {
            var ledgerBalances = new List<LedgerBalance>();
            // AVG rather than SUM of the opening balance, because the join repeats the ledger row
            // once per transaction: a ledger opening at 500 with three debits would sum to 1500
            // but averages to 500. Because the date test sits on the joined transaction columns, a
            // ledger with no debit in the range yields no row here.
            foreach (IDataRecord row in Database.Query("SELECT L.ID, L.NAME, L.GROUPID, G.NAME, AVG(L.OPENINGBALANCE) AS OB, SUM(D.AMOUNT) AS DB FROM LEDGERS L LEFT JOIN GROUPS G ON G.ID=L.GROUPID LEFT JOIN TRANSACTIONS D ON D.DEBIT=L.ID" +
                " WHERE (D.TRANSACTIONDATE>='" + from.ToString("yyyy-MM-dd 00:00:00") + "' AND D.TRANSACTIONDATE<='" + upto.ToString("yyyy-MM-dd 23:59:59") + "') " + (GroupId > 0 ? " AND L.GROUPID=" + GroupId.ToString() + " " : "") + "GROUP BY L.ID, L.NAME, L.GROUPID, G.NAME ORDER BY L.NAME"))
            {
                ledgerBalances.Add(new LedgerBalance
                {
                    Id = Convert.ToInt32(row[0]),
                    LedgerName = row[1].ToString(),
                    GroupId = Convert.ToInt32(row[2]),
                    GroupName = row[3].ToString(),
                    OpeningBalance = Math.Round(Convert.ToDecimal(row[4]), 2),
                    DebitAmount = row[5] == DBNull.Value ? 0m : Math.Round(Convert.ToDecimal(row[5]), 2),
                });
            }
            // Same shape as the debit query but joined on the credit column, so row[5] is the
            // credit sum for the period.
            foreach (IDataRecord row in Database.Query("SELECT L.ID, L.NAME, L.GROUPID, G.NAME, AVG(L.OPENINGBALANCE) AS OB, SUM(D.AMOUNT) AS CB FROM LEDGERS L LEFT JOIN GROUPS G ON G.ID=L.GROUPID LEFT JOIN TRANSACTIONS D ON D.CREDIT=L.ID" +
                " WHERE (D.TRANSACTIONDATE>='" + from.ToString("yyyy-MM-dd 00:00:00") + "' AND D.TRANSACTIONDATE<='" + upto.ToString("yyyy-MM-dd 23:59:59") + "') " + (GroupId > 0 ? " AND L.GROUPID=" + GroupId.ToString() + " " : "") + "GROUP BY L.ID, L.NAME, L.GROUPID, G.NAME ORDER BY L.NAME"))
            {
                // A ledger with both debits and credits in the range gets its credit set on the
                // existing entry; one with only credits gets a new entry.
                var b = ledgerBalances.Find(a => a.Id == Convert.ToInt32(row[0]));
                if (b != null)
                {
                    // A null credit sum reads as zero.
                    b.CreditAmount = row[5] == DBNull.Value ? 0m : Math.Round(Convert.ToDecimal(row[5]), 2);
                }
                else
                {
                    ledgerBalances.Add(new LedgerBalance
                    {
                        Id = Convert.ToInt32(row[0]),
                        LedgerName = row[1].ToString(),
                        GroupId = Convert.ToInt32(row[2]),
                        GroupName = row[3].ToString(),
                        OpeningBalance = Math.Round(Convert.ToDecimal(row[4]), 2),
                        CreditAmount = Math.Round(Convert.ToDecimal(row[5]), 2)
                    });
                }
            }
            // Ledgers with a non-zero opening balance, regardless of date, so those with no
            // transactions in the range still appear. Ledgers already found keep the values from
            // the earlier passes.
            foreach (var row in Database.Query("SELECT L.ID, L.NAME, L.GROUPID, G.NAME, AVG(L.OPENINGBALANCE) AS OB, SUM(D.AMOUNT) AS DB FROM LEDGERS L LEFT JOIN GROUPS G ON G.ID=L.GROUPID LEFT JOIN TRANSACTIONS D ON D.DEBIT=L.ID" +
                " WHERE OPENINGBALANCE<>0 " + (GroupId > 0 ? " AND L.GROUPID=" + GroupId.ToString() + " " : "") + "GROUP BY L.ID, L.NAME, L.GROUPID, G.NAME ORDER BY L.NAME"))
            {
                var Id = Convert.ToInt32(row[0]);
                var ob = row[4] == DBNull.Value ? 0m : Math.Round(Convert.ToDecimal(row[4]), 2); //openingbalance
                var b = ledgerBalances.Find(a => a.Id == Id);
                if (b == null)
                {
                    ledgerBalances.Add(new LedgerBalance
                    {
                        Id = Convert.ToInt32(row[0]),
                        LedgerName = row[1].ToString(),
                        GroupId = Convert.ToInt32(row[2]),
                        GroupName = row[3].ToString(),
                        OpeningBalance = ob,
                        DebitAmount = 0m,
                        CreditAmount = 0m,
                    });
                }

            }
            return ledgerBalances;
        }

        /// <summary>
        /// Runs lazily: the ledger queries run only when the result is enumerated, and again on
        /// each enumeration, so callers materialise it as Prepare does with ToList. Groups follow
        /// the order in which their first ledger appears, and each total takes its GroupName from
        /// that first ledger.
        /// </summary>
        public static IEnumerable<LedgerBalance> GetGroupBalances(DateTime from, DateTime upto)
        {
            var groupBalances = GetLedgerBalances(from, upto, 0);

            var gp = groupBalances.GroupBy(a => a.GroupId);
            foreach (var itm in gp)
            {
                // The three amounts are summed, so the group row's Balance equals the sum of its
                // ledgers' balances.
                yield return new LedgerBalance
                {
                    Id = 0,
                    LedgerName = "",
                    GroupId = itm.First().GroupId,
                    GroupName = itm.First().GroupName,
                    OpeningBalance = itm.Sum(a => a.OpeningBalance),
                    DebitAmount = itm.Sum(a => a.DebitAmount),
                    CreditAmount = itm.Sum(a => a.CreditAmount),
                };
            }

        }

    }

    public class BalanceSheetReport
    {
        /// <summary>
        /// Returns the finished HTML for the period. The layout resource must hold one
        /// &lt;repeat&gt;…&lt;/repeat&gt; block describing a two-sided row with {{1}} to {{4}},
        /// plus {{DB}}, {{CB}} and the profile placeholders. The block is cut out and replaced by
        /// &lt;BASEREPEAT&gt;, which later receives every generated row.
        /// </summary>
        public string Prepare(DateTime from, DateTime upto)
        {
            string layout = Resources.balancesheet.ToString();
            string strBase = ReportHelpers.GetBase(layout, "<repeat>", "</repeat>", "");
            string strAccount = ReportHelpers.GetString(layout, "<repeat>", "</repeat>");
            // Only the first profile row feeds the header, and its StateId picks the state whose
            // name and code are printed.
            Profile profile = Database.Result<Profile>(Database.Query("SELECT TOP 1 * FROM PROFILE")).FirstOrDefault();
            States state = States.GetData(Database.Select(new States { Id = profile.StateId }).FirstOrDefault());

            strBase = strBase.Replace("{{PATH}}", ReportHelpers.GetPath());
            strBase = strBase.Replace("{{COMPANY}}", profile.Name);
            strBase = strBase.Replace("{{ADDRESS}}", profile.Address);
            strBase = strBase.Replace("{{CITY}}", profile.City);
            strBase = strBase.Replace("{{PIN}}", profile.Pincode);
            strBase = strBase.Replace("{{STATE}}", state.Name);
            strBase = strBase.Replace("{{PHONE}}", profile.Phone);
            strBase = strBase.Replace("{{FAX}}", profile.Fax);
            strBase = strBase.Replace("{{MOBILE}}", profile.Mobile);
            strBase = strBase.Replace("{{EMAIL}}", profile.Email);
            strBase = strBase.Replace("{{WEBSITE}}", profile.Website);
            strBase = strBase.Replace("{{STATECODE}}", state.Code);
            strBase = strBase.Replace("{{GSTIN}}", profile.GSTin);
            strBase = strBase.Replace("{{FROM}}", from.ToString("dd-MM-yyyy"));
            strBase = strBase.Replace("{{UPTO}}", upto.ToString("dd-MM-yyyy"));

            string strBody = "";
            string strLoop = "";

            strBody = strLoop;

            var ldL = new List<PrintList>();
            var ldR = new List<PrintList>();

            // TotalDB accumulates the credit-balance groups and TotalCB the debit-balance groups
            // plus closing stock.
            decimal TotalDB = 0;
            decimal TotalCB = 0;

            //balance sheet total...
            //======================

            var groups = Database.Result<Groups>(Database.Query("SELECT * FROM Groups WHERE Type>=0 AND Type<=2 ORDER BY Name"));
            // Both lists are materialised once, so the per-group loop searches them without
            // rerunning the queries. Only groups of Type 0 to 2 are considered.
            var groupBalances = BalanceViewModel.GetGroupBalances(from, upto).ToList();
            var ledgerBalances = BalanceViewModel.GetLedgerBalances(from, upto, 0).ToList();

            // Groups arrive ordered by name, and each one with a non-zero total becomes one row on
            // the side given by its sign.
            foreach (var lvl2 in groups)
            {
                // Profit & loss groups, matched by name case-insensitively, are left off the
                // sheet.
                if (lvl2.Name.ToLower().Contains("profit & loss")) continue;
                var groupBalance = groupBalances.FirstOrDefault(a => a.GroupId == lvl2.Id);
                if (groupBalance == null) continue;
                var Balance = groupBalance.Balance;
                // The link carries from and upto formatted with the current culture's default
                // DateTime format.
                string GroupName = string.Format("<a href='#GroupSummaryReport?id={0}&from={1}&upto={2}'>{3}{4}</a>", lvl2.Id, from, upto, lvl2.Name, "");
                if (Balance == 0) continue;
                // A negative (credit) balance goes to ldR, which fills the {{1}}/{{2}} slots; a
                // group at -2,500.00 prints 2,500.00 there.
                if (Balance < 0)
                {
                    string subH = "";
                    // Groups with Id 4 or 11 print only their total, with no per-ledger lines.
                    if (lvl2.Id != 4 && lvl2.Id != 11)
                    {
                        foreach (var Lg in ledgerBalances.Where(a => a.GroupId == lvl2.Id).ToList().OrderBy(a => a.LedgerName))
                        {
                            decimal lgB = Lg.Balance;
                            string lgN = string.Format("<a href='#LedgerReport?id={0}&from={1}&upto={2}'>{3}</a>", Lg.Id, from, upto, Lg.LedgerName);
                            if (lgB != 0)
                            {
                                // Ledger amounts are negated so credit balances print positive; a
                                // ledger in this group with a debit balance of 100 prints -100.00.
                                subH += "<span class='subtxt'>" + lgN + "</span>  <span class='subamt'>" + (lgB * -1).ToString("N2") + "</span><br />";
                            }
                        }
                    }
                    ldR.Add(new PrintList { Text = GroupName, Value = Math.Abs(Balance), SubText = subH });
                    TotalDB += Math.Abs(Balance);
                }
                else
                {
                    // A positive (debit) balance goes to ldL, which fills the {{3}}/{{4}} slots,
                    // with ledger amounts printed as they are.
                    string subH = "";
                    if (lvl2.Id != 4 && lvl2.Id != 11)
                    {
                        foreach (var Lg in ledgerBalances.Where(a => a.GroupId == lvl2.Id).ToList().OrderBy(a => a.LedgerName))
                        {
                            decimal lgB = Lg.Balance;
                            string lgN = string.Format("<a href='#LedgerReport?id={0}&from={1}&upto={2}'>{3}</a>", Lg.Id, from, upto, Lg.LedgerName);
                            if (lgB != 0)
                            {
                                subH += "<span class='subtxt'>" + lgN + "</span>  <span class='subamt'>" + lgB.ToString("N2") + "</span><br />";
                            }
                        }
                    }
                    ldL.Add(new PrintList { Text = GroupName, Value = Math.Abs(Balance), SubText = subH });
                    TotalCB += Math.Abs(Balance);
                }
            }

            // The first ledger whose name contains closing stock, case-insensitively, supplies the
            // stock value when its balance is non-zero.
            var stk = ledgerBalances.Where(a => a.LedgerName.ToLower().Contains("closing stock")).FirstOrDefault();
            decimal stkValue = 0;
            if (stk != null)
            {
                stkValue = stk.Balance;
            }

            // A ledger named like "closing stock" wins; otherwise the value comes from the stock
            // report for the same period. A ledger in one of the groups above is already counted
            // in its group's row.
            var closingStock = new LedgerBalance
            {
                Id = -2,
                LedgerName = "Closing Stock",
                DebitAmount = 0,
                CreditAmount = (stkValue != 0) ? stkValue : ClosingStockReport.ClosingStockBalances(from, upto).Sum(a => a.StockValue),
                GroupId = -2,
                GroupName = "Closing Stock",
                OpeningBalance = 0
            };

            // stk.GroupId is read only when stkValue is non-zero, which means stk was found. The
            // row is added when the value came from the stock report, or when the ledger's group
            // was not printed above (a profit & loss group counts as not printed). It goes on the
            // debit side as an absolute value.
            if (closingStock.CreditAmount != 0 && (stkValue == 0 || !groups.Any(a => a.Id == stk.GroupId && !a.Name.ToLower().Contains("profit & loss"))))
            {
                ldL.Add(new PrintList { Text = closingStock.LedgerName, Value = Math.Abs(closingStock.CreditAmount), SubText = "" });
                TotalCB += Math.Abs(closingStock.CreditAmount);
            }

            // Both sides share one set of rows, so the row count is the length of the longer side.
            int maxL = ldL.Count();
            int maxR = ldR.Count();
            int maxN = maxL > maxR ? maxL : maxR;

            // Each copy of the row template has its slots renamed with the row number, so {{1}}
            // becomes {{1-3}} in row 3, letting each side be filled by index on its own.
            for (int i = 1; i <= maxN; i++)
            {
                strLoop = strAccount;
                strLoop = strLoop.Replace("{{1}}", "{{1-" + i.ToString() + "}}");
                strLoop = strLoop.Replace("{{2}}", "{{2-" + i.ToString() + "}}");
                strLoop = strLoop.Replace("{{3}}", "{{3-" + i.ToString() + "}}");
                strLoop = strLoop.Replace("{{4}}", "{{4-" + i.ToString() + "}}");
                strBody += strLoop;
            }

            int n = 0;
            // The nth entry on each side replaces its numbered slots: the text slot gets the name
            // link, a rule and the ledger lines, and the value slot gets the amount in N2 format.
            foreach (PrintList p in ldR)
            {
                n++;
                strBody = strBody.Replace("{{1-" + n.ToString() + "}}", p.Text + "<hr/>" + p.SubText);
                strBody = strBody.Replace("{{2-" + n.ToString() + "}}", p.Value.ToString("N2") + "<hr/>");
            }
            n = 0;
            foreach (PrintList p in ldL)
            {
                n++;
                strBody = strBody.Replace("{{3-" + n.ToString() + "}}", p.Text + "<hr/>" + p.SubText);
                strBody = strBody.Replace("{{4-" + n.ToString() + "}}", p.Value.ToString("N2") + "<hr/>");
            }

            // Slots left unfilled on the shorter side are blanked: with 3 credit rows and 5 debit
            // rows, rows 4 and 5 lose {{1-n}} and {{2-n}}.
            for (int i = 1; i <= maxN; i++)
            {
                strBody = strBody.Replace("{{1-" + i.ToString() + "}}", "");
                strBody = strBody.Replace("{{2-" + i.ToString() + "}}", "");
                strBody = strBody.Replace("{{3-" + i.ToString() + "}}", "");
                strBody = strBody.Replace("{{4-" + i.ToString() + "}}", "");
            }

            // Net is the larger total and is printed at the foot of both columns; the difference
            // row below makes up the smaller side. With TotalDB 12,000 and TotalCB 10,500, Net is
            // 12,000 and a Net Loss of 1,500 goes in the {{3}}/{{4}} slots.
            decimal Net = TotalDB > TotalCB ? TotalDB : TotalCB;

            //add net profit or loss...
            //==========================

            if ((TotalDB - TotalCB) != 0)
            {

                // A positive value means the credit-balance total is larger, so the gap shows as
                // Net Loss on the debit side; otherwise it shows as Net Profit on the credit side.
                // This row uses the unnumbered slots and is appended after all group rows.
                var profit = TotalDB - TotalCB;
                strLoop = strAccount;
                if (profit > 0)
                {
                    strLoop = strLoop.Replace("{{1}}", "");
                    strLoop = strLoop.Replace("{{2}}", "");
                    strLoop = strLoop.Replace("{{3}}", "<p style='text-align: right; margin: 0; padding: 0; color: red; font-style: italic'>Net Loss</p>");
                    strLoop = strLoop.Replace("{{4}}", "<i style='color: red'>" + (Net - TotalCB).ToString("N2") + "</i>");
                }
                else
                {
                    strLoop = strLoop.Replace("{{1}}", "<p style='text-align: right; margin: 0; padding: 0; color: green; font-style: italic'>Net Profit</p>");
                    strLoop = strLoop.Replace("{{2}}", "<i style='color: green'>" + (Net - TotalDB).ToString("N2") + "</i>");
                    strLoop = strLoop.Replace("{{3}}", "");
                    strLoop = strLoop.Replace("{{4}}", "");
                }
                strBody += strLoop;
            }

            strBase = strBase.Replace("{{DB}}", Net.ToString("N2"));
            strBase = strBase.Replace("{{CB}}", Net.ToString("N2"));
            // <BASEREPEAT> matches the marker GetBase inserts when its expanded argument is empty.
            strBase = strBase.Replace("<BASEREPEAT>", strBody);

            return strBase;
        }
    }
}

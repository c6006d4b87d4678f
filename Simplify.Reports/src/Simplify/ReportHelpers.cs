/*
 * Shared helpers for the HTML reports: cutting a template around repeat markers, choosing a report
 * by its name, formatting amounts, and writing rupee amounts in words with crore, lakh and
 * thousand grouping.
 */
using Simplify.Core.DataHelpers;
using Simplify.Reports;
using System;
using System.Linq;
using System.Text;

namespace Simplify
{
    public static class ReportHelpers
    {
        public static string GetPath()
        {
            // Prepare writes this base directory into {{PATH}} with backslashes turned into
            // forward slashes.
            return (AppDomain.CurrentDomain.BaseDirectory).Replace("\\", "/");
        }

        /// <summary>
        /// Rounds to paise, then splits on the decimal point of the default ToString, so 1234.5
        /// gives rs 1234 and ps 50; amounts beyond int range throw in Convert.ToInt32.
        /// </summary>
        public static string RupeesInwords(decimal money)
        {
            string price = "";
            money = Math.Round(money, 2);
            if (money.ToString().Contains("."))
            {
                int rs = Convert.ToInt32(money.ToString().Substring(0, money.ToString().IndexOf(".")));
                string fraction = money.ToString().Substring(money.ToString().IndexOf(".") + 1);
                if (fraction.Length == 1) fraction += "0";
                int ps = Convert.ToInt32(fraction);
                string sRs = InWords(rs);
                string sPs = InWords(ps);
                // InWords puts and before the last group when it has no hundreds, so amounts under
                // 1000 start with and; the leading and and its space are cut. For 1234.50 the
                // paise words and Fifty become Fifty paise, giving One Thousand Two Hundred and
                // Thirty Four and Fifty paise.
                if (sRs.StartsWith("and"))
                {
                    sRs = sRs.Substring(4);
                }
                if (sPs.StartsWith("and"))
                {
                    sPs = sPs.Substring(4) + " paise";
                }
                // Zero paise leave only the rupee words, so 1234.00 reads One Thousand Two Hundred
                // and Thirty Four.
                if (ps > 0)
                {
                    price = sRs + " and " + sPs;
                }
                else
                {
                    price = sRs;
                }
            }
            else
            {
                // A decimal with no fractional digits, such as 1234m, prints without a point and
                // is converted whole.
                price = InWords(Convert.ToInt32(money.ToString()));
                if (price.StartsWith("and"))
                {
                    price = price.Substring(4);
                }
            }
            return price;
        }

        private static string InWords(int numbers)
        {
            int number = numbers;
            if (number == 0)
                return "Zero";
            // int.MinValue is returned as a fixed string because negating it would overflow.
            if (number == int.MinValue)
                return "Minus Two Hundred and Fourteen Crore Seventy Four Lakh Eighty Three Thousand Six Hundred and Forty Eight";

            int[] groups = new int[4];
            int first = 0;

            int u, h, t;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            if (number < 0)
            {
                sb.Append("Minus ");
                number = -number;
            }
            string[] words0 = { "", "One ", "Two ", "Three ", "Four ", "Five ", "Six ", "Seven ", "Eight ", "Nine " };
            string[] words1 = { "Ten ", "Eleven ", "Twelve ", "Thirteen ", "Fourteen ", "Fifteen ", "Sixteen ", "Seventeen ", "Eighteen ", "Nineteen " };
            string[] words2 = { "Twenty ", "Thirty ", "Forty ", "Fifty ", "Sixty ", "Seventy ", "Eighty ", "Ninety " };
            string[] words3 = { "Thousand ", "Lakh ", "Crore " };
            // Splits into units (last three digits), thousands and lakhs (two digits each) and
            // crores (the rest, up to 214): 12,345,678 gives 678, 45, 23 and 1.
            groups[0] = number % 1000;        // units
            groups[1] = number / 1000;
            groups[2] = number / 100000;
            groups[1] = groups[1] - 100 * groups[2];   // thousands
            groups[3] = number / 10000000;    // crores
            groups[2] = groups[2] - 100 * groups[3];   // lakhs
            for (int i = 3; i > 0; i--)
            {
                if (groups[i] != 0)
                {
                    first = i;
                    break;
                }
            }
            // Each non-zero group is written as hundreds, then tens and ones, then its scale word;
            // 12,345,678 reads One Crore Twenty Three Lakh Forty Five Thousand Six Hundred and
            // Seventy Eight.
            for (int i = first; i >= 0; i--)
            {
                if (groups[i] == 0) continue;
                u = groups[i] % 10;           // ones 
                t = groups[i] / 10;
                h = groups[i] / 100;          // hundreds
                t = t - 10 * h;               // tens
                if (h > 0) sb.Append(words0[h] + "Hundred ");
                if (u > 0 || t > 0)
                {
                    // And comes before the tens and ones when hundreds precede them, or in the
                    // units group even without hundreds; the second case is the leading and that
                    // RupeesInwords removes.
                    if (h > 0 || i == 0) sb.Append("and ");
                    if (t == 0)
                        sb.Append(words0[u]);
                    else if (t == 1)
                        sb.Append(words1[u]);
                    else
                        sb.Append(words2[t - 2] + words0[u]);
                }
                if (i != 0) sb.Append(words3[i - 1]);
            }
            return sb.ToString().TrimEnd();
        }

        public static string GetString(string d, string start, string end)
        {
            // Returns the text between the first start marker and the next end marker after it,
            // with both markers excluded; a missing end marker makes the length negative and
            // Substring throws.
            int startIndex = d.IndexOf(start) + start.Length;
            int endIndex = d.IndexOf(end, startIndex);
            return d.Substring(startIndex, endIndex - startIndex);
        }

        public static string GetBase(string d, string start, string end, string expanded = "")
        {
            string strBase = "";
            // Replaces the first start-to-end block, markers included, with <BASEREPEAT> followed
            // by expanded and a closing bracket; callers later swap that marker for the generated
            // rows.
            int rPreStart = d.IndexOf(start);
            int rPostEnd = d.IndexOf(end, rPreStart) + end.Length;
            strBase = d.Substring(0, rPreStart);
            strBase = strBase + "<BASEREPEAT" + expanded + ">" + d.Substring(rPostEnd);

            return strBase;
        }

        public static string PrepareReports(this string report, int typeId, DateTime from, DateTime upto, string filterValue = null)
        {
            // Picks the report by case-insensitive substring in the order written, so the first
            // matching name wins and an unmatched name returns an empty string. Only the sales,
            // purchases and stock reports receive typeId and filterValue.
            string strLower = report.ToLower();
            if (strLower.Contains("sales"))
            {
                return new SalesReport().Prepare(typeId, from, upto, filterValue);
            }
            else if (strLower.Contains("purchases"))
            {
                return new PurchasesReport().Prepare(typeId, from, upto, filterValue);
            }
            else if (strLower.Contains("stock report"))
            {
                return new ClosingStockReport().Prepare(typeId, from, upto, filterValue);
            }
            else if (strLower.Contains("day book"))
            {
                return new DayBookReport().Prepare(from, upto);
            }
            else if (strLower.Contains("trial balance"))
            {
                return new TrialBalanceReport().PrepareTB(from, upto);
            }
            else if (strLower.Contains("profit & loss"))
            {
                return new ProfitLossReport().Prepare(from, upto);
            }
            else if (strLower.Contains("balance sheet"))
            {
                return new BalanceSheetReport().Prepare(from, upto);
            }
            else if (strLower.Contains("gstr-1"))
            {
                return new GSTR1Report().Prepare(from, upto);
            }

            return "";
        }

        public static string ZeroHyphen(decimal value, string format = "0")
        {
            // Shows zero as a hyphen; the default format 0 rounds to a whole number, so 12.6
            // prints 13.
            if (value == 0) return "-"; else return value.ToString(format);
        }
        public static string ZeroHyphenAmount(decimal value)
        {
            // Like ZeroHyphen but with two decimals and no group separators, so 1234.5 prints
            // 1234.50.
            if (value == 0) return "-"; else return value.ToString("0.00");
        }
    }
}

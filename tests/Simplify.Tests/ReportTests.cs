using System;
using System.IO;
using System.Linq;
using Simplify;
using Simplify.Core.DataHelpers;
using Simplify.Core.Models;
using Simplify.Reports;
using Xunit;

namespace Simplify.Tests
{
    /// <summary>
    /// The reports and invoices of Simplify.Reports, run as the program calls them, over one small
    /// company saved through Core.
    /// </summary>
    public class ReportTests
    {
        // Ledgers 5-7 and accounts 1-3 follow the four seeded ledgers, then ledger 8 Capital; items
        // are 1 rice, 2 bottle, 3 jug.
        const int RaviLedger = 5, Ravi = 1, Meera = 2, Kaveri = 3;
        static readonly DateTime From = new DateTime(2026, 4, 1), Upto = new DateTime(2027, 3, 31, 23, 59, 59);

        public ReportTests()
        {
            TestDatabase.Create();

            var profile = Database.GetList<Profile>().Single();
            profile.StateId = 27; // Karnataka, code 29
            Database.Update(profile);

            Database.Insert(new Ledgers { Name = "Ravi Traders", GroupId = 11, Status = 1 });
            Database.Insert(new Ledgers { Name = "Meera Stores", GroupId = 11, Status = 1 });
            Database.Insert(new Ledgers { Name = "Kaveri Suppliers", GroupId = 4, Status = 1 });
            // The capital brought in is the opening stock below, a credit balance.
            Database.Insert(new Ledgers { Name = "Capital", GroupId = 1, OpeningBalance = -950, Status = 1 });
            Database.BulkInsert(new[]
            {
                new Accounts { LedgerId = 5, Name = "Ravi Traders", StateId = 27, GSTin = "29ABCDE1234F1Z5", Status = 1 },
                new Accounts { LedgerId = 6, Name = "Meera Stores", StateId = 31, GSTin = "", Status = 1 },
                new Accounts { LedgerId = 7, Name = "Kaveri Suppliers", StateId = 27, GSTin = "29AAACK1234A1Z1", Status = 1 },
            }.ToList());
            // Opening stock is valued at OpeningStockValue per unit: 10 x 35 + 5 x 120 = 950.
            Database.BulkInsert(new[]
            {
                new Items { Name = "Basmati Rice", HSNSAC = "1006", Manufacturer = "Alpha Foods", Category = "Grains", Unit = "Kg", CGST = 2.5m, SGST = 2.5m, IGST = 5, OpeningStockQuantity = 10, OpeningStockValue = 35, Expiry = new DateTime(1900, 1, 1), Status = 1 },
                new Items { Name = "Steel Bottle", HSNSAC = "7323", Manufacturer = "Beta Metals", Category = "Kitchen", BatchNo = "B12", Unit = "Nos", CGST = 9, SGST = 9, IGST = 18, OpeningStockQuantity = 5, OpeningStockValue = 120, Expiry = new DateTime(2027, 1, 31), Status = 1 },
                new Items { Name = "Copper Jug", HSNSAC = "7418", Manufacturer = "Beta Metals", Category = "Kitchen", Unit = "Nos", Status = 1 },
            }.ToList());

            // Purchase 1: rice 100 x 40 + bottles 20 x 150 = 7000, tax 740, value 7740.
            Save(new Purchases { InvoiceNo = 1, InvoiceDate = On(4, 5), SupplierInvNo = "K-77", SupplierInvDate = On(4, 4), BillId = Kaveri, Status = 1 },
                "PurchaseId", Line<PurchaseDetails>(1, 100, 40, 5), Line<PurchaseDetails>(2, 20, 150, 18));
            // Sale 1 on credit: rice 10 x 60 + bottles 2 x 250 less 20 = 1080, tax 116.40, value 1196.40.
            Save(new Sales { InvoiceNo = 1, InvoiceDate = On(4, 10), PayByDate = On(5, 10), PaymentMode = 1, BillId = Ravi, ShippedId = Ravi, Status = 1 },
                "SalesId", Line<SaleDetails>(1, 10, 60, 5), Line<SaleDetails>(2, 2, 250, 18, 20));
            // Sale 2, cash and interstate: bottles 3 x 250 = 750, IGST 135, value 885.
            Save(new Sales { InvoiceNo = 2, InvoiceDate = On(4, 12), InterstateSale = 1, BillId = Meera, ShippedId = Meera, Status = 1 },
                "SalesId", Line<SaleDetails>(2, 3, 250, 18, 0, true));
            // Rice 2 x 60 back from sale 1: value 126. One bottle back to the supplier: value 177.
            Save(new SalesReturn { InvoiceNo = 1, InvoiceDate = On(4, 15), OriginalInvNo = "1", OriginalInvDate = On(4, 10), BillId = Ravi, Status = 1 },
                "SalesReturnId", Line<SaleReturnDetails>(1, 2, 60, 5));
            Save(new PurchasesReturn { InvoiceNo = 1, InvoiceDate = On(4, 16), OriginalInvNo = "K-77", OriginalInvDate = On(4, 4), BillId = Kaveri, Status = 1 },
                "PurchasesReturnId", Line<PurchaseReturnDetails>(2, 1, 150, 18));

            // Postings: ledger 1 Cash, 3 Sales, 4 Purchases; the receipt refers to invoice 1.
            Database.BulkInsert(new[]
            {
                Voucher(5, 1, On(4, 5), 4, 7, 7740m, ""),
                Voucher(7, 1, On(4, 10), RaviLedger, 3, 1196.40m, ""),
                Voucher(7, 2, On(4, 12), 1, 3, 885m, ""),
                Voucher(1, 1, On(4, 20), 1, RaviLedger, 500m, "1"),
            }.ToList());
        }

        static DateTime On(int month, int day) => new DateTime(2026, month, day, 10, 0, 0);

        static T Line<T>(int item, decimal quantity, decimal rate, decimal gst, decimal discount = 0, bool interstate = false) where T : new()
        {
            var line = new T();
            void Set(string name, object value) => typeof(T).GetProperty(name).SetValue(line, value);
            Set("ItemsId", item);
            Set("Quantity", quantity);
            Set("Rate", rate);
            Set("Discount", discount);
            Set("CGST", interstate ? 0 : gst / 2);
            Set("SGST", interstate ? 0 : gst / 2);
            Set("IGST", interstate ? gst : 0);
            return line;
        }

        /// <summary>
        /// Saves a header with the totals of its lines, as the entry pages work them out, then the
        /// lines under the new id.
        /// </summary>
        static void Save<T>(object header, string key, params T[] lines)
        {
            decimal Get(T line, string name) => (decimal)typeof(T).GetProperty(name).GetValue(line);
            void Set(string name, decimal value) => header.GetType().GetProperty(name).SetValue(header, value);
            Set("BasicAmount", lines.Sum(l => Get(l, "Quantity") * Get(l, "Rate")));
            foreach (var (total, amount) in new[] { ("Discount", "Discount"), ("CGST", "CGSTAmount"), ("SGST", "SGSTAmount"), ("IGST", "IGSTAmount") })
                Set(total, lines.Sum(l => Get(l, amount)));
            int id = Database.Insert(header, true);
            foreach (var line in lines)
                typeof(T).GetProperty(key).SetValue(line, id);
            Database.BulkInsert(lines.ToList());
        }

        static Transactions Voucher(int type, int no, DateTime on, int debit, int credit, decimal amount, string reference) =>
            new Transactions { Type = type, TransactionNo = no, TransactionDate = on, ValueDate = on, Debit = debit, Credit = credit, Amount = amount, ReferenceNo = reference, Series = "", Remarks = "", Status = 1 };

        static void AssertFilled(string page)
        {
            Assert.Contains("Company Name", page);
            Assert.DoesNotContain("{{", page);
            Assert.DoesNotContain("BASEREPEAT", page);
        }

        static void AssertShows(string page, string shown, string hidden)
        {
            AssertFilled(page);
            foreach (var text in shown.Split('|'))
                Assert.Contains(text, page);
            foreach (var text in hidden.Split('|').Where(a => a != ""))
                Assert.DoesNotContain(text, page);
        }

        /// <summary>
        /// Every report the report dialog offers, with the title and type it passes and the
        /// filter it offers for 55 (manufacturer), 66 (category) and 77 (product and batch).
        /// </summary>
        [Theory]
        // Sales lines 600 + 480 + 750 = 1830 less rice returned 120; the filters keep one item.
        [InlineData("Sales Report", 1, "", "Basmati Rice|Steel Bottle|1,830.00|120.00|1,710.00", "<h1>")]
        [InlineData("Sales Report", 55, "Alpha Foods", "<h1>Alpha Foods</h1>|600.00|120.00|480.00", "Steel Bottle")]
        [InlineData("Sales Report", 66, "Kitchen", "Steel Bottle|1,230.00", "Basmati Rice")]
        [InlineData("Sales Report", 2, "", "Ravi Traders|Meera Stores|2,081.40|126.00|1,955.40", "")]
        // Local 600 at 5% and 480 at 18%; interstate 750 with IGST 135.
        [InlineData("Sales Report", 3, "", "<td>5.00</td>|<td>18.00</td>|1,080.00|750.00|135.00", "")]
        // Only the credit sale is pending: 1196.40 less the 500 received against it.
        [InlineData("Sales Report", 4, "", "Ravi Traders|1,196.40|500.00|696.40", "Meera Stores")]
        [InlineData("Purchases Report", 1, "", "7,000.00|150.00|6,850.00", "")]
        [InlineData("Purchases Report", 55, "Beta Metals", "<h1>Beta Metals</h1>|3,000.00|150.00|2,850.00", "Basmati Rice")]
        [InlineData("Purchases Report", 66, "Grains", "4,000.00", "Steel Bottle")]
        [InlineData("Purchases Report", 2, "", "K-77|7,740.00|177.00|7,563.00", "")]
        [InlineData("Purchases Report", 3, "", "7,000.00|740.00|27.00", "")]
        // Closing rice 10 + 100 - 10 + 2 = 102 at 40; bottles 5 + 20 - 5 - 1 = 19 at 150.
        [InlineData("Stock Report", 1, "", "Closing Stock Report|<td>102</td>|<td>19</td>|4080.00|2850.00|6930.00", "Copper Jug")]
        [InlineData("Stock Report", 55, "Beta Metals", "<h1>Beta Metals</h1>|<td>19</td>|2850.00", "Basmati Rice")]
        [InlineData("Stock Report", 66, "Grains", "<h1>Grains</h1>|<td>102</td>|4080.00", "Steel Bottle")]
        // Bottle history: bought 20 (3000), returned 1 (150), sold 2 less 20 and 3 (1230).
        [InlineData("Stock Report", 77, "Steel Bottle - B12", "Product History: Steel Bottle - B12|Kaveri Suppliers|Meera Stores|3000.00|150.00|1230.00|5.00", "")]
        [InlineData("Stock Report", 2, "", "Best-to-Bad Stock Report from 01-04-2026|Basmati Rice|Copper Jug", "<h1>")]
        [InlineData("Stock Report", 3, "", "Empty Stock Report|Copper Jug", "Basmati Rice")]
        [InlineData("Stock Report", 4, "", "Negative Stock Report", "Steel Bottle")]
        [InlineData("Stock Report", 5, "", "Positive Stock Report|Basmati Rice|Steel Bottle", "Copper Jug")]
        // The bottle (19 in stock) expires on 31-01-2027; rice has no expiry.
        [InlineData("Stock Report", 6, "", "Expiring / Expired Stock Report|Steel Bottle", "Basmati Rice")]
        [InlineData("Day Book", 1, "", "P-1|S-1|S-2|RPT-1|10,321.40", "")]
        // Debits: opening stock 950, cash 1385, purchases 7740, debtors 696.40; credits: capital 950,
        // sales 2081.40, creditors 7740.
        [InlineData("Trial Balance", 1, "", "Opening Stock|Cash-in-Hand|Sundry Debtors|Sundry Creditors|2,081.40|10,771.40", "Difference in balance")]
        // Opening stock 950 + purchases 7740 against sales 2081.40 + closing stock 6930.
        [InlineData("Profit & Loss A/c.", 1, "", "Opening Stock|Closing Stock|Net Profit|321.40|9,011.40", "Net Loss")]
        // Capital 950 and creditors 7740 against cash 1385, debtors 696.40 and closing stock 6930.
        [InlineData("Balance Sheet", 1, "", "Capital Account|Sundry Creditors|Sundry Debtors|Closing Stock|Net Profit|321.40|9,011.40", "Net Loss")]
        public void DialogReportsShowTheData(string title, int type, string filter, string shown, string hidden)
        {
            AssertShows(title.PrepareReports(type, From, Upto, filter), shown, hidden);
        }

        [Fact]
        public void BestToBadOpeningLeavesOutASaleOnTheFromDate()
        {
            // A picked date is midnight: rice stands at 102 then, and 4 are sold at that instant.
            var on = new DateTime(2026, 4, 20);
            Save(new Sales { InvoiceNo = 3, InvoiceDate = on, BillId = Ravi, ShippedId = Ravi, Status = 1 }, "SalesId", Line<SaleDetails>(1, 4, 60, 5));
            var page = new ClosingStockReport().Prepare(2, on, Upto, "");
            Assert.Contains("Basmati Rice</a></td><td>Kg</td><td>102</td><td>-</td><td>4</td><td>-</td><td>-</td><td>98</td>", page);
        }

        [Fact]
        public void BestToBadPassesOverAPurchaseWithoutLines()
        {
            Database.Insert(new Purchases { InvoiceNo = 2, InvoiceDate = On(4, 21), SupplierInvNo = "K-78", SupplierInvDate = On(4, 21), BillId = Kaveri, Status = 1 });
            AssertShows(new ClosingStockReport().Prepare(2, From, Upto), "Best-to-Bad Stock Report|Basmati Rice", "");
        }

        /// <summary>
        /// The product history opens from the link of the stock report and of the expiring report
        /// for the batched bottle, as PrintPage passes the link's id.
        /// </summary>
        [Theory]
        [InlineData(1)]
        [InlineData(6)]
        public void StockReportLinksOpenTheProductHistory(int type)
        {
            var link = System.Text.RegularExpressions.Regex.Match(new ClosingStockReport().Prepare(type, From, Upto), "#ProductHistoryReport\\?id=([^&]*)&[^>]*>Steel Bottle");
            var page = new ClosingStockReport().Prepare(77, From, Upto, link.Groups[1].Value);
            AssertShows(page, "Product History: Steel Bottle - B12|Meera Stores|1230.00", "");
        }

        [Fact]
        public void LedgerRunsTheBalanceOverTheYear()
        {
            var page = LedgerReport.Prepare(RaviLedger, From, Upto);
            AssertShows(page, "Ledger: Ravi Traders|To <a|Sales</a>|By <a|Ref: <b>1</b>|<th>1,196.40</th><th>500.00</th><th>696.40</th><th>Dr</th>|data-debit=\"1196\"", "Opening Balance");
        }

        [Fact]
        public void LedgerFoldsOpeningAndEarlierPostingsIntoTheOpeningRow()
        {
            var ledger = Ledgers.GetList().Single(a => a.Id == RaviLedger);
            ledger.OpeningBalance = 1000;
            Database.Update(ledger);

            // 1000 opening plus the 1196.40 sale before the 15th; only the receipt is in range.
            var page = LedgerReport.Prepare(RaviLedger, new DateTime(2026, 4, 15), Upto);
            AssertShows(page, "Opening Balance|<td>2,196.40</td><td>Dr</td>|<th>0.00</th><th>500.00</th><th>1,696.40</th><th>Dr</th>", "Sales</a>");
        }

        [Fact]
        public void FinalAccountsShowEachBalanceOnce()
        {
            // Commission is a third credit in the statement, beside two debits: 421.40 profit.
            Database.Insert(new Ledgers { Name = "Commission Received", GroupId = 18, Status = 1 });
            Database.Insert(Voucher(1, 2, On(4, 22), 1, 9, 100m, ""));
            AssertShows(new ProfitLossReport().Prepare(From, Upto), "Commission Received|Sales</a>|Closing Stock|Net Profit|421.40|9,111.40", "");

            // A closing stock ledger under Stock-in-Hand is counted in that group's row alone.
            Database.Insert(new Ledgers { Name = "Closing Stock", GroupId = 12, OpeningBalance = 6930, Status = 1 });
            AssertShows(new BalanceSheetReport().Prepare(From, Upto), "Stock-in-Hand|Net Profit|421.40|9,111.40", "16,041.40");
        }

        [Fact]
        public void GroupSummaryListsTheLedgersOfAGroup()
        {
            var page = new TrialBalanceReport().PrepareGSR(11, From, Upto);
            AssertShows(page, "Group Summary: Sundry Debtors|Ravi Traders|1,196.40|696.40", "Meera Stores");
        }

        [Fact]
        public void Gstr1SortsSuppliesAndNotesIntoItsSections()
        {
            // A large interstate sale to the unregistered buyer (300000 + IGST and 1000 untaxed),
            // a large one to him not marked interstate (300000 + CGST and SGST), and one bottle
            // back from sale 2 and one from sale 3.
            Save(new Sales { InvoiceNo = 3, InvoiceDate = On(4, 25), InterstateSale = 1, BillId = Meera, ShippedId = Meera, Status = 1 },
                "SalesId", Line<SaleDetails>(2, 1000, 300, 18, 0, true), Line<SaleDetails>(3, 10, 100, 0, 0, true));
            Save(new Sales { InvoiceNo = 4, InvoiceDate = On(4, 25), BillId = Meera, ShippedId = Meera, Status = 1 },
                "SalesId", Line<SaleDetails>(2, 1000, 300, 18));
            Save(new SalesReturn { InvoiceNo = 2, InvoiceDate = On(4, 26), InterstateSale = 1, OriginalInvNo = "2", OriginalInvDate = On(4, 12), BillId = Meera, Status = 1 },
                "SalesReturnId", Line<SaleReturnDetails>(2, 1, 250, 18, 0, true));
            Save(new SalesReturn { InvoiceNo = 3, InvoiceDate = On(4, 27), InterstateSale = 1, OriginalInvNo = "3", OriginalInvDate = On(4, 25), BillId = Meera, Status = 1 },
                "SalesReturnId", Line<SaleReturnDetails>(2, 1, 300, 18, 0, true));
            var folder = Path.Combine(Path.GetTempPath(), "simplify-gst-" + Guid.NewGuid().ToString("N"));
            var desktop = Environment.GetEnvironmentVariable("XDG_DESKTOP_DIR");
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", Path.Combine(folder, "Desktop"));
            try
            {
                var page = "GSTR-1".PrepareReports(1, From, new DateTime(2026, 4, 30, 23, 59, 59));
                // Sale 1 to the registered buyer splits by rate, sale 2 is small to Tamil Nadu (33)
                // less its return, sales 3 and 4 are large; returns are notes for the registered
                // buyer and for the unregistered one against a large sale.
                AssertShows(page, "B2B Invoices|<td>29ABCDE1234F1Z5</td><td>1</td>|<td>600.00</td>|<td>480.00</td>|B2CS Invoices|<td>OE</td><td>33</td><td>18.00</td><td>500.00</td>"
                    + "|B2CL Invoices|<td>355000.00</td><td>33</td><td>0.00</td><td>1000.00</td>|<td>355000.00</td><td>33</td><td>18.00</td><td>300000.00</td>"
                    + "|<td>4</td><td>25-Apr-2026</td><td>354000.00</td><td>33</td><td>18.00</td><td>300000.00</td>|CDNR Details|<td>126.00</td>|CDNUR Details|<td>B2CL</td><td>3</td>", "<td>B2CL</td><td>2</td>");

                // The files go to "GST Files" on the desktop, named with Windows separators.
                string Csv(string name) => File.ReadAllText(Path.Combine(folder, "Desktop") + @"\GST Files\" + name + ".csv");
                Assert.StartsWith("GSTIN/UIN of Recipient,", Csv("b2b"));
                Assert.Contains("\n29ABCDE1234F1Z5,1,10-Apr-2026,1196.40,29,N,Regular,,5.00,600.00,0.00", Csv("b2b"));
                Assert.Contains("\n3,25-Apr-2026,355000.00,33,,0.00,1000.00,0.00", Csv("b2cl"));
                Assert.Contains("\n4,25-Apr-2026,354000.00,33,,18.00,300000.00,0.00", Csv("b2cl"));
                Assert.Contains("\nOE,33,18.00,500.00,0.00,", Csv("b2cs"));
                Assert.Contains("\n29ABCDE1234F1Z5,1,10-Apr-2026,1,15-Apr-2026,C,01,29,126.00,5.00,120.00,0.00,N", Csv("cdnr"));
                Assert.Contains("\nB2CL,3,27-Apr-2026,C,3,25-Apr-2026,01,33,354.00,18.00,300.00,0.00,N", Csv("cdnur"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", desktop);
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void AmountInWordsRoundsToPaise()
        {
            // 2.5 x 10.25 unrounded.
            Assert.Equal("Twenty Five and Sixty Two paise", ReportHelpers.RupeesInwords(25.625m));
        }

        /// <summary>
        /// A local document uses the CGST and SGST layout and an interstate one the IGST layout.
        /// </summary>
        [Theory]
        [InlineData("sale", "TAX INVOICE|Ravi Traders|CGST|58.20|<th>1196.40</th>|One Thousand One Hundred and Ninety Six and Forty paise|CREDIT", "IGST|RETURN")]
        [InlineData("interstate sale", "TAX INVOICE|Meera Stores|IGST|135.00|<th>885.00</th>|Eight Hundred and Eighty Five|CASH", "CGST|RETURN")]
        [InlineData("sales return", "TAX INVOICE / SALES RETURN|Ravi Traders|CGST|3.00|<th>126.00</th>|One Hundred and Twenty Six", "IGST")]
        [InlineData("purchases return", "TAX INVOICE / PURCHASES RETURN|Kaveri Suppliers|K-77|13.50|<th>177.00</th>", "IGST|SALES RETURN")]
        public void InvoicesShowTheDocumentTotals(string document, string shown, string hidden)
        {
            string page;
            switch (document)
            {
                case "sale": page = PrintInvoices.SelectedSalesInvoice(1); break;
                case "interstate sale": page = PrintInvoices.SelectedSalesInvoice(2); break;
                case "sales return": page = PrintInvoices.SelectedSalesReturnInvoice(1); break;
                default: page = PrintInvoices.SelectedPurchasesReturnInvoice(1); break;
            }
            AssertShows(page, shown, hidden);
        }
    }
}

/*
 * Tests that post invoices as ledger transactions and read them back through the ledger and trial
 * balance reports. Each invoice is inserted first and then posted. A second post with the flag set
 * to true replaces the earlier entry for that invoice instead of adding one, so every test expects
 * one entry per invoice. Entries are told apart by type, series and number, which is how removing
 * one series' invoice leaves another series' invoice with the same number alone.
 */
using System;
using System.Linq;
using Simplify.Core;
using Simplify.Core.DataHelpers;
using Simplify.Core.Models;
using Simplify.Reports;
using Xunit;

namespace Simplify.Tests
{
    public class PostingTests
    {
        /// <summary>
        /// The reporting window is the first quarter of the 2026-27 year, ending at the last second
        /// of 30 June.
        /// </summary>
        private static readonly DateTime From = new DateTime(2026, 4, 1), Upto = new DateTime(2026, 6, 30, 23, 59, 59);

        public PostingTests()
        {
            TestDatabase.Create();
        }

        /// <summary>
        /// A party as the account page makes one: its ledger under the given group, then the account.
        /// </summary>
        private static int Party(string name, int groupId, out int ledgerId)
        {
            // The ledger is inserted first so the account can refer to its new Id; the caller gets
            // the account Id back and the ledger Id out.
            ledgerId = Database.Insert(new Ledgers { Name = name, GroupId = groupId, Status = 1 }, true);
            return Database.Insert(new Accounts { Name = name, LedgerId = ledgerId, Status = 1 }, true);
        }

        /// <summary>
        /// A sale and a purchase stored as the Add pages store them, with lines, then posted; the
        /// Update pages post again for editing.
        /// </summary>
        [Fact]
        public void SalesAndPurchasesArePostedToThePartiesAndTheTrialBalance()
        {
            int customer = Party("Ravi Traders", 11, out int customerLedger);
            int supplier = Party("Mehta Supplies", 4, out int supplierLedger);
            var sale = new Sales { Series = "A", InvoiceNo = 1, InvoiceDate = new DateTime(2026, 5, 2), BillId = customer, ShippedId = customer, BasicAmount = 1000m, Discount = 100m, CGST = 81m, SGST = 81m, Status = 1 };
            sale.Id = Database.Insert(sale, true);
            // The sale's lines are stored under its new Id, as the entry page saves them.
            Database.BulkInsert(new[] { new SaleDetails { SalesId = sale.Id, ItemsId = 1, Quantity = 10, Rate = 100, Discount = 100, CGST = 9, SGST = 9 } }.ToList(), true);
            var purchase = new Purchases { Series = "A", InvoiceNo = 1, InvoiceDate = new DateTime(2026, 5, 1), BillId = supplier, BasicAmount = 600m, IGST = 108m, Status = 1 };
            purchase.Id = Database.Insert(purchase, true);

            Transactions.PostSales(sale, false);
            Transactions.PostPurchases(purchase, false);
            // Posting again with true replaces the first entries, so the list below still holds
            // one sale and one purchase.
            Transactions.PostSales(sale, true);
            Transactions.PostPurchases(purchase, true);

            var posted = Database.GetList<Transactions>().OrderBy(a => a.Type).ToList();
            Assert.Equal(new[] { 5, 7 }, posted.Select(a => a.Type));
            // The purchase debits ledger 4 and credits the supplier's ledger: 600 + 108 IGST =
            // 708.
            Assert.Equal((4, supplierLedger, 708m), (posted[0].Debit, posted[0].Credit, posted[0].Amount));
            // The sale debits the customer's ledger and credits ledger 3: 1000 - 100 + 81 + 81 =
            // 1062.
            Assert.Equal((customerLedger, 3, 1062m), (posted[1].Debit, posted[1].Credit, posted[1].Amount));
            // The ledger report labels the entries with S- and P- before the invoice number.
            Assert.Contains("S-1", LedgerReport.Prepare(customerLedger, From, Upto));
            Assert.Contains("P-1", LedgerReport.Prepare(supplierLedger, From, Upto));

            var trialBalance = new TrialBalanceReport().PrepareTB(From, Upto);
            // The 1062 appears on the credit side of Sales Accounts, and no difference line
            // follows, so the postings balance.
            Assert.Contains("Sales Accounts</a></td><td>-</td><td>1,062.00</td>", trialBalance);
            Assert.DoesNotContain("Difference in balance", trialBalance);
        }

        /// <summary>
        /// Invoice numbers restart in each series: editing or deleting B-1 leaves A-1's entry.
        /// </summary>
        [Fact]
        public void EditingOneSeriesKeepsTheOtherSeriesEntry()
        {
            int customer = Party("Ravi Traders", 11, out _);
            var first = new Sales { Series = "A", InvoiceNo = 1, InvoiceDate = new DateTime(2026, 5, 2), BillId = customer, BasicAmount = 120m, Status = 1 };
            var second = new Sales { Series = "B", InvoiceNo = 1, InvoiceDate = new DateTime(2026, 5, 3), BillId = customer, BasicAmount = 448m, Status = 1 };
            first.Id = Database.Insert(first, true);
            second.Id = Database.Insert(second, true);

            Transactions.PostSales(first, false);
            Transactions.PostSales(second, false);
            // Reposting B-1 must not replace A-1, though both have invoice number 1.
            Transactions.PostSales(second, true);
            Assert.Equal(new[] { "A", "B" }, Database.GetList<Transactions>().Select(a => a.Series).OrderBy(a => a));

            Transactions.RemovePosted(TransactionType.Sales, "B", 1);
            // Only A-1's entry of 120 remains after B-1's is removed.
            Assert.Equal(120m, Database.GetList<Transactions>().Single().Amount);
        }

        [Fact]
        public void SalesReturnIsPostedOnceAndShownInThePartyLedger()
        {
            int account = Party("Ravi Traders", 11, out int ledger);
            var invoice = new SalesReturn { Series = "A", InvoiceNo = 7, InvoiceDate = new DateTime(2026, 5, 10), BillId = account, BasicAmount = 1000m, CGST = 90m, SGST = 90m, Status = 1 };
            invoice.Id = Database.Insert(invoice, returnIdentity: true);
            Assert.True(invoice.Id > 0);

            Transactions.PostSalesReturn(invoice, false);
            invoice.BasicAmount = 500m;
            // The repost after the edit replaces the first entry: 1000 + 90 + 90 = 1180 becomes
            // 500 + 90 + 90 = 680.
            Transactions.PostSalesReturn(invoice, true);

            var posted = Database.GetList<Transactions>().Single();
            Assert.Equal((int)TransactionType.SalesReturn, posted.Type);
            // The reference is the invoice number held as text.
            Assert.Equal("7", posted.ReferenceNo);
            // A sales return debits ledger 3 and credits the party, the opposite of a sale.
            Assert.Equal(3, posted.Debit);
            Assert.Equal(ledger, posted.Credit);
            Assert.Equal(680m, posted.Amount);

            var report = LedgerReport.Prepare(ledger, From, Upto);
            // The ledger report labels a sales return SR- with its number and links the Sales
            // side.
            Assert.Contains("SR-7", report);
            Assert.Contains("Sales</a>", report);
            Assert.Contains("680.00", report);
        }

        [Fact]
        public void PurchasesReturnDebitsTheSupplier()
        {
            int account = Party("Mehta Supplies", 4, out int ledger);
            var invoice = new PurchasesReturn { Series = "A", InvoiceNo = 3, InvoiceDate = new DateTime(2026, 5, 12), BillId = account, BasicAmount = 200m, IGST = 36m, Status = 1 };
            invoice.Id = Database.Insert(invoice, true);

            Transactions.PostPurchasesReturn(invoice, false);

            var posted = Database.GetList<Transactions>().Single();
            Assert.Equal((int)TransactionType.PurchasesReturn, posted.Type);
            // A purchases return debits the supplier and credits ledger 4, the opposite of a
            // purchase.
            Assert.Equal(ledger, posted.Debit);
            Assert.Equal(4, posted.Credit);
            // The ledger report labels a purchases return PR- with its number.
            Assert.Contains("PR-3", LedgerReport.Prepare(ledger, From, Upto));
        }

        [Fact]
        public void VoucherNumbersRunPerSeriesAndType()
        {
            foreach (var t in new[] { (1, "A", 4), (1, "B", 9), (2, "A", 7) })
                Database.Insert(new Transactions { Type = t.Item1, Series = t.Item2, TransactionNo = t.Item3, TransactionDate = From, ValueDate = From });

            // The next number is the highest for that type and series plus one; B's 9 does not
            // raise A's 4.
            Assert.Equal(5, new Transactions { Type = 1 }.NewTransactionNumber("A"));
            // Type 2 keeps its own count in series A: 7 gives 8.
            Assert.Equal(8, new Transactions { Type = 2 }.NewTransactionNumber("A"));
            // A series with no vouchers of that type starts at 1.
            Assert.Equal(1, new Transactions { Type = 1 }.NewTransactionNumber("C"));
        }
    }
}

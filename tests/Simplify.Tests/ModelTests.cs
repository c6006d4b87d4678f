/*
 * Tests of the invoice models and their helpers. They cover totals worked out from the lines with
 * the interstate switch, change notices after the line collection is replaced, product lookups
 * from lines built before the product existed, next invoice numbers per series and type, and the
 * fiscal-year and end-of-day helpers.
 */
using System;
using Simplify.Core.DataHelpers;
using Simplify.Core.Helpers;
using Simplify.Core.Models;
using Xunit;

namespace Simplify.Tests
{
    /// <summary>
    /// The invoice rules the entry pages and printed invoices rest on.
    /// </summary>
    public class ModelTests
    {
        public ModelTests()
        {
            // Runs before every test; the numbering and product lookups read from this fresh
            // database.
            TestDatabase.Create();
        }

        [Fact]
        public void InvoiceTotalsFollowTheLinesAndTheInterstateSwitch()
        {
            var sale = new Sales { HandlingCharge = 10m, Rounding = -0.2m };
            // Discount is an amount off the line: 2 x 50.25 = 100.50 less 5 is 95.50, and the
            // second line adds 100.
            sale.Item.Add(new SaleDetails { Quantity = 2, Rate = 50.25m, Discount = 5m, CGST = 9, SGST = 9 });
            sale.Item.Add(new SaleDetails { Quantity = 1, Rate = 100m, CGST = 2.5m, SGST = 2.5m });

            // 95.50 at 9% is 8.595, rounded to 8.60 for each half; 100 at 2.5% is 2.50. As IGST the
            // rates are added first: 95.50 at 18% is 17.19.
            Assert.Equal(195.50m, sale.TotalSubTotal);
            Assert.Equal(11.10m, sale.TotalCGST);
            // 195.50 + 11.10 CGST + 11.10 SGST = 217.70.
            Assert.Equal(217.70m, sale.GrandTotal);
            // The handling charge and rounding come after tax: 217.70 + 10 - 0.2 = 227.50.
            Assert.Equal(227.50m, sale.GrandTotalIncludingCharges);

            // Switching to interstate moves the tax to IGST and zeroes CGST; switching back
            // restores it.
            sale.InterstateSale = 1;
            Assert.Equal(0m, sale.TotalCGST);
            Assert.Equal(22.19m, sale.TotalIGST);
            sale.InterstateSale = 0;
            Assert.Equal(11.10m, sale.TotalSGST);
            Assert.Equal(0m, sale.TotalIGST);

            // A binding writing the same value back leaves every kind of invoice's taxes alone.
            sale.InterstateSale = 0;
            Assert.Equal(11.10m, sale.TotalCGST);
            // The same check runs through dynamic so that one loop covers the three other invoice
            // types.
            foreach (dynamic invoice in new object[] { new Purchases(), new SalesReturn(), new PurchasesReturn() })
            {
                // Each line's type comes from the generic argument of the invoice's Item
                // collection, so each invoice gets its own line type.
                var line = (InvoiceLine)Activator.CreateInstance(invoice.Item.GetType().GetGenericArguments()[0]);
                line.Quantity = 1; line.Rate = 100m; line.CGST = 9; line.SGST = 9;
                invoice.Item.Add((dynamic)line);
                invoice.InterstateSale = 0;
                // 100 at 9% gives 9 of CGST, unchanged after the repeated assignment.
                Assert.Equal(9m, (decimal)invoice.TotalCGST);
            }
        }

        [Fact]
        public void TotalsFollowTheLinesOfANewlyAssignedCollection()
        {
            var names = new System.Collections.Generic.List<string>();
            var sale = new Sales();
            var purchase = new Purchases();
            sale.PropertyChanged += (s, e) => names.Add("sale " + e.PropertyName);
            purchase.PropertyChanged += (s, e) => names.Add("purchase " + e.PropertyName);
            sale.Item = new System.Collections.ObjectModel.ObservableCollection<SaleDetails>();
            purchase.Item = new System.Collections.ObjectModel.ObservableCollection<PurchaseDetails>();
            // Clearing here keeps only the notices raised by adding a line, not those raised by
            // the assignments.
            names.Clear();

            sale.Item.Add(new SaleDetails { Quantity = 1, Rate = 10m });
            purchase.Item.Add(new PurchaseDetails { Quantity = 1, Rate = 10m });
            // GrandTotal is announced only if the model listens to the collection it was handed
            // rather than the one it was built with.
            Assert.Contains("sale GrandTotal", names);
            Assert.Contains("purchase GrandTotal", names);
        }

        [Fact]
        public void LinesFindAProductAddedAfterTheFirstLineWasBuilt()
        {
            // One line of each kind is built before the product exists, so any product list fixed
            // at that moment would lack it.
            new SaleDetails();
            new SaleReturnDetails();
            new PurchaseReturnDetails();
            int id = Database.Insert(new Items { Name = "Steel Bottle", BatchNo = "B12", Expiry = new DateTime(2027, 1, 31), Status = 1 }, true);

            Assert.Equal("Steel Bottle", new SaleDetails { ItemsId = id }.GoodService);
            Assert.Equal("B12", new SaleReturnDetails { ItemsId = id }.BatchNo);
            Assert.Equal(new DateTime(2027, 1, 31), new PurchaseReturnDetails { ItemsId = id }.Expiry);
            // A line with no product chosen yet, or whose product was deleted, shows no name.
            Assert.Null(new SaleReturnDetails().GoodService);
        }

        [Fact]
        public void InvoiceNumbersRunPerSeries()
        {
            // The apostrophe in O'Neil must survive the number lookup's query.
            Database.Insert(new Sales { Series = "A", InvoiceNo = 41 });
            Database.Insert(new Sales { Series = "O'Neil", InvoiceNo = 3 });
            Database.Insert(new PurchasesReturn { Series = "A", InvoiceNo = 2 });

            // The next number is the highest in that series plus one: 41 gives 42.
            Assert.Equal(42, new Sales().NewInvoiceNumber("A"));
            Assert.Equal(4, new Sales().NewInvoiceNumber("O'Neil"));
            // A series with no invoices starts at 1.
            Assert.Equal(1, new Sales().NewInvoiceNumber("B"));
            // Numbers are kept per invoice type: the return in series A runs 2 to 3, while
            // Purchases has none in A and starts at 1.
            Assert.Equal(3, new PurchasesReturn().NewInvoiceNumber("A"));
            Assert.Equal(1, new Purchases().NewInvoiceNumber("A"));
        }

        [Fact]
        public void FiscalYearAndEndOfDay()
        {
            // 1 April opens the 2026-27 fiscal year.
            Assert.Equal("2026-27", new DateTime(2026, 4, 1).DateTimeToFiscalString());
            // EndOfDate keeps the date and moves the time to 23:59:59.
            Assert.Equal(new DateTime(2027, 3, 31, 23, 59, 59), new DateTime(2027, 3, 31, 8, 30, 0).EndOfDate());
        }
    }
}

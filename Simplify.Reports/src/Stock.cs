/*
 * Two record types for stock and product reports, whose derived totals are recomputed on every
 * read from the settable amounts.
 */
using System;

namespace Simplify.Reports
{
    public class Stock
    {
        public int Id { get; set; }
        public string HSNCode { get; set; }
        public string Name { get; set; }
        public decimal Opening { get; set; }
        public decimal Purchases { get; set; }
        public decimal Sales { get; set; }
        public decimal PurchaseReturns { get; set; }
        public decimal SalesReturns { get; set; }
        /// <summary>
        /// Example: opening 10, purchases 5 and sales returns 1, less sales 4 and purchase returns
        /// 2, gives 10; it goes negative when outflows exceed inflows.
        /// </summary>
        public decimal Closing { get => Opening + Purchases + SalesReturns - (Sales + PurchaseReturns); }
        public string UoM { get; set; }
        public decimal LastPrice { get; set; }
        /// <summary>
        /// Closing stock is valued at LastPrice only.
        /// </summary>
        public decimal StockValue { get => Closing * LastPrice; }
    }

    public class ProductHistory
    {
        public int Id { get; set; }
        public int InvoiceNo { get; set; }
        public DateTime InvoiceDate { get; set; }
        public int PartyLedgerId { get; set; }
        public string PartyName { get; set; }
        public decimal Quantity { get; set; }
        public string UoM { get; set; }
        public decimal Rate { get; set; }
        public decimal Discount { get; set; }
        /// <summary>
        /// Discount is subtracted as an amount after Quantity times Rate.
        /// </summary>
        public decimal TaxableValue { get => Quantity * Rate - Discount; }
        public decimal TaxRate { get; set; }
        public decimal CessRate { get; set; }
        /// <summary>
        /// Both rates are percentages; taxable 100 at 18 and cess 1 gives 19.
        /// </summary>
        public decimal TaxAmount { get => TaxableValue * TaxRate * 0.01M + TaxableValue * CessRate * 0.01M; }
        public decimal NetAmount { get => TaxableValue + TaxAmount; }
    }
}

/*
 * Holds one product's report row of quantity, amount and discount, and derives a per-unit rate
 * from them.
 */
namespace Simplify.Reports
{
    public class ProductPurchaseReport
    {
        public int Id { get; set; }
        public string HSNCode { get; set; }
        public string Name { get; set; }
        public decimal Quantity { get; set; }
        public string UoM { get; set; }
        public decimal Amount { get; set; }
        public decimal Discount { get; set; }

        /// <summary>
        /// Computed on each read, for example Amount 100 over Quantity 4 gives 25. A zero Quantity
        /// throws DivideByZeroException.
        /// </summary>
        public decimal Rate { get { return Amount / Quantity; } }
    }
}

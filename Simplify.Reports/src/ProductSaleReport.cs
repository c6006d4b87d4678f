/*
 * Holds one product's sold quantity, amount and discount, with a derived unit rate.
 */
namespace Simplify.Reports
{
    public class ProductSaleReport
    {
        public int Id { get; set; }
        public string HSNCode { get; set; }
        public string Name { get; set; }
        public decimal Quantity { get; set; }
        public string UoM { get; set; }
        public decimal Amount { get; set; }
        public decimal Discount { get; set; }
        /// <summary>
        /// Amount 250 over Quantity 10 gives 25; zero Quantity throws DivideByZeroException.
        /// </summary>
        public decimal Rate { get { return Amount / Quantity; } }
    }
}

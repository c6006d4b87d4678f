/*
 * A settable summary row keyed by a code string, holding quantity, value and separate tax amounts,
 * with nothing that computes one from another.
 */
namespace Simplify.Reports
{
#pragma warning disable CS1591, CS1570
    /// <summary>
    /// Summary for HSN (Table 12 of GSTR-1)
    /// </summary>
    public class HSN
    {
        public string HSNCode { get; set; }
        public string Description { get; set; }        
        public string UQC { get; set; }
        /// <summary>
        /// Decimal keeps fractional quantities exactly, and an unset quantity reads as zero.
        /// </summary>
        public decimal TotalQuantity { get; set; }
        public decimal TotalValue { get; set; }       
        public decimal TaxableValue { get; set; }       
        public decimal IntegratedTaxAmount { get; set; }        
        public decimal CentralTaxAmount { get; set; }
        public decimal StateTaxAmount { get; set; }
        public decimal CessAmount { get; set; }
    }
}

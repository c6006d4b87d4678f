namespace Simplify.Reports
{
    /// <summary>
    /// Plain data holder with no validation; every figure defaults to zero, so an unset component
    /// reads as no tax rather than missing.
    /// </summary>
    public class TaxSplit
    {
        // Integrated Tax
        public decimal ITaxRate { get; set; }
        public decimal ITaxAmount { get; set; }
        /// <summary>
        /// TaxableValue is the base for all components, not only integrated tax.
        /// </summary>
        public decimal TaxableValue { get; set; }

        // Central Tax (CGST)
        public decimal CTaxRate { get; set; }
        public decimal CTaxAmount { get; set; }

        // State Tax (SGST)
        public decimal STaxRate { get; set; }
        public decimal STaxAmount { get; set; }

        // Optional (E-Commerce / Compensation Cess)
        public decimal CessAmount {  get; set; }
    }
}

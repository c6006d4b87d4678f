/*
 * Holds report totals for one GST value, split into local and interstate amounts, taxes and cess.
 */
namespace Simplify.Reports
{
    public class TaxWiseReport
    {
        public decimal GST { get; set; }
        public decimal Local { get; set; }
        public decimal LocalTax { get; set; }
        public decimal LocalCess { get; set; }
        /// <summary>
        /// Recomputed on each read, for example 100 + 18 + 2 gives 120.
        /// </summary>
        public decimal TotalLocal => Local + LocalTax + LocalCess;
        public decimal Interstate { get; set; }
        public decimal InterstateTax { get; set; }
        public decimal InterstateCess { get; set; }
        public decimal TotalInterstate => Interstate + InterstateTax + InterstateCess;
    }
}

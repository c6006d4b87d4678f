using System;

namespace Simplify.Reports
{

#pragma warning disable CS1591, CS1570
    /// <summary>
    /// Details of other supplies to unregistered persons (B2CS-Annexure to GSTR-l)
    ///</summary>
    public class B2CS
    {
        public string Type { get; set; }
        public string PlaceOfSupply { get; set; }
        public string EComGSTin { get; set; }
        /// <summary>
        /// Decimal keeps rates and amounts free of binary rounding, but no range is enforced, so
        /// zero or negative values pass through.
        /// </summary>
        public decimal TaxRate { get; set; }
        public decimal TaxableValue { get; set; }
        public decimal CessAmount { get; set; }
    }
}

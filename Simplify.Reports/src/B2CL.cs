using System;

namespace Simplify.Reports
{
#pragma warning disable CS1591, CS1570

    /// <summary>
    /// Details of intra-State inter-state (B2CL-Aimexure to GSTR-l) supplies to unregistered persons in tax invoices
    ///</summary>
    public class B2CL
    {
        
        public string InvoiceNo { get; set; }
        /// <summary>
        /// An unset invoice date holds DateTime.MinValue, because DateTime cannot be null.
        /// </summary>
        public DateTime InvoiceDate { get; set; }
        public decimal InvoiceValue { get; set; }
        public string PlaceOfSupply { get; set; }
        /// <summary>
        /// Strings are not validated here, and an unset one stays null.
        /// </summary>
        public string EComGSTin { get; set; }
        public decimal TaxRate { get; set; }
        public decimal TaxableValue { get; set; }
        public decimal CessAmount { get; set; }
      
    }
}

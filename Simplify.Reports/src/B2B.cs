/*
 * A mutable record of public auto-properties with no validation or logic, so callers fill and read
 * every field directly.
 */
using System;

namespace Simplify.Reports
{
#pragma warning disable CS1591, CS1570

    /// <summary>
    /// Details of invoices of taxpayers having GSTIN ())b2b(Annexure to GSTRR-l)
    /// </summary>
    public class B2B
    {
        public string GSTin { get; set; }
        public string InvoiceNo { get; set; }
        /// <summary>
        /// This is non-nullable, so a row built without it reads as DateTime.MinValue, while
        /// strings stay null and decimals stay zero until assigned.
        /// </summary>
        public DateTime InvoiceDate { get; set; }
        public decimal InvoiceValue { get; set; }
        public string PlaceOfSupply { get; set; }
        public bool ReverseCharge { get; set; }
        public string InvoiceType { get; set; }
        public string EComGSTin { get; set; }
        public decimal TaxRate { get; set; }
        public decimal TaxableValue { get; set; }
        public decimal CessAmount { get; set; }
    }
}

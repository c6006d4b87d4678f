/*
 * Holds the same fields as CDNR, except that GSTin is replaced by URType and the order differs; it
 * is a settable record with no logic.
 */
using System;

namespace Simplify.Reports
{
#pragma warning disable CS1591, CS1570

    /// <summary>
    /// Details of Credit/ Debit Notes/Refund Vouchers (Annexure to GSTR-l)
    /// </summary>
    public class CDNUR
    {

        public string URType { get; set; }
        public string VoucherNo { get; set; }
        public DateTime VoucherDate { get; set; }
        public string DocumentType { get; set; }
        public string InvoiceNo { get; set; }
        public DateTime InvoiceDate { get; set; }
        public string ReasonForIssuing { get; set; }
        public string PlaceOfSupply { get; set; }
        public decimal VoucherValue { get; set; }
        public decimal TaxRate { get; set; }
        public decimal TaxableValue { get; set; }
        public decimal CessAmount { get; set; }
        /// <summary>
        /// A bool defaults to false, so rows that never set it read as false.
        /// </summary>
        public bool PreGST { get; set; }

    }
}

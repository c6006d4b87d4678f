/*
 * A settable record for one voucher row, carrying both its own number and date and those of an
 * invoice; no member checks any value.
 */
using System;

namespace Simplify.Reports
{
#pragma warning disable CS1591, CS1570

    /// <summary>
    /// Details of Credit/ Debit Notes/Refund Vouchers (Schedule CDNR)
    /// </summary>
    public class CDNR
    {
        public string GSTin { get; set; }
        public string InvoiceNo { get; set; }
        /// <summary>
        /// Both dates are non-nullable, so an unset one reads as DateTime.MinValue rather than
        /// null.
        /// </summary>
        public DateTime InvoiceDate { get; set; }
        public string VoucherNo { get; set; }
        public DateTime VoucherDate { get; set; }
        public string DocumentType { get; set; }
        public string ReasonForIssuing { get; set; }
        public string PlaceOfSupply { get; set; }
        public decimal VoucherValue { get; set; }
        public decimal TaxRate { get; set; }
        public decimal TaxableValue { get; set; }     
        public decimal CessAmount { get; set; }
        public bool PreGST { get; set; }
    }
}

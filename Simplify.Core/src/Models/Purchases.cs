/*
 * Holds one purchase invoice record and keeps data-bound views informed of its changes. It stores
 * header fields, invoice-level tax and charge amounts, reverse-charge tax amounts, and a
 * collection of PurchaseDetails items. Each setter stores its value and then raises
 * PropertyChanged for itself and for the read-only totals that depend on it. Those totals are
 * computed on every read, either from the header fields or by summing the items. GetData builds an
 * instance from a database row without loading any items, BilledTo looks up the related account
 * each time it is read, and NewInvoiceNumber reads the current highest number in a series.
 */
namespace Simplify.Core.Models {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using Simplify.Core.DataHelpers;

    /// <summary>
    /// Every stored property follows one pattern: compare with the current field, return if equal,
    /// store the value, then raise PropertyChanged for each derived property that reads it and
    /// finally for itself. The names are string literals, so renaming a property means updating
    /// every string that names it.
    /// </summary>
    public class Purchases : IBaseClass, INotifyPropertyChanged {
        private int _Id;
        private string _Series;
        private int _InvoiceNo;
        private DateTime _InvoiceDate;
        private int _PaymentMode;
        /// <summary>
        /// A value of 0 selects the CGST/SGST split on items, and any nonzero value selects IGST,
        /// as the InterstateSale setter's loop shows.
        /// </summary>
        private int _InterstateSale;
        private int _ReverseCharge;
        private string _SupplierInvNo;
        private DateTime _SupplierInvDate;
        private string _TransportMode;
        private string _VehicleNo;
        private string _AdvanceReceiptNo;
        private int _BillId;
        private decimal _BasicAmount;
        private decimal _Discount;
        private decimal _CGST;
        private decimal _SGST;
        private decimal _IGST;
        private decimal _Cess;
        private decimal _HandlingCharge;
        private decimal _InsuranceCharge;
        private decimal _OtherCharge;
        private decimal _Rounding;
        private decimal _ReverseCGST;
        private decimal _ReverseSGST;
        private decimal _ReverseIGST;
        private decimal _ReverseCess;
        private string _ERNo;
        private DateTime _PayByDate;
        private int _UserId;        
        private int _Status;
        /// <summary>
        /// Assigned in the constructor before any other setter runs, so the InterstateSale setter
        /// and the Item-based totals always find a collection to iterate.
        /// </summary>
        private ObservableCollection<PurchaseDetails> _Item;

        public int Id {
            get { return this._Id; }
            set {
                if (this._Id == value)
                    return;
                this._Id = value;
                this.NotifyPropertyChanged("Id");
            }
        }
        public string Series {
            get { return this._Series; }
            set {
                // The comparison is ordinal, so a change in letter case counts as a change and
                // raises the event; null replacing null does not.
                if (String.Equals(this._Series, value, StringComparison.Ordinal))
                    return;
                this._Series = value;
                this.NotifyPropertyChanged("Series");
            }
        }
        public int InvoiceNo {
            get { return this._InvoiceNo; }
            set {
                if (this._InvoiceNo == value)
                    return;
                this._InvoiceNo = value;
                this.NotifyPropertyChanged("InvoiceNo");
            }
        }
        public DateTime InvoiceDate {
            get { return this._InvoiceDate; }
            set {
                // DateTime equality compares ticks only, so a value that differs only in Kind is
                // treated as unchanged and raises no event.
                if(EqualityComparer<DateTime>.Default.Equals(this._InvoiceDate, value))
                    return;
                this._InvoiceDate = value;
                this.NotifyPropertyChanged("InvoiceDate");
            }
        }
        public int PaymentMode {
            get { return this._PaymentMode; }
            set {
                if (this._PaymentMode == value)
                    return;
                this._PaymentMode = value;
                this.NotifyPropertyChanged("PaymentMode");
            }
        }
        /// <summary>
        /// Raised through NotifyPropertyChanged; the constructor and GetData assign properties
        /// before any handler can subscribe, so those assignments reach no listener.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        public int InterstateSale {
            get { return this._InterstateSale; }
            set {
                if (value == this._InterstateSale)
                    return;
                this._InterstateSale = value;
                this.NotifyPropertyChanged("InterstateSale");
                // The loop runs only when the value changes. With an empty Item, as in GetData,
                // it does nothing, so loading a record never rewrites item taxes.
                foreach (var item in this.Item) {
                    // The old values are copied first because CGST and SGST are overwritten before
                    // the new IGST is computed from their sum.
                    decimal cgst = item.CGST;
                    decimal sgst = item.SGST;
                    decimal igst = item.IGST;
                    item.CGST = this._InterstateSale == 0 ? igst / 2 : 0;
                    item.SGST = this._InterstateSale == 0 ? igst / 2 : 0;
                    item.IGST = this._InterstateSale == 0 ? 0 : cgst + sgst;
                    // These are raised once for each item, so n items produce n copies of each
                    // event, and an empty list produces none.
                    this.NotifyPropertyChanged("TotalCGST");
                    this.NotifyPropertyChanged("TotalSGST");
                    this.NotifyPropertyChanged("TotalIGST");
                }
            }
        }
        public int ReverseCharge {
            get { return this._ReverseCharge; }
            set {
                if (this._ReverseCharge == value)
                    return;
                this._ReverseCharge = value;
                this.NotifyPropertyChanged("ReverseCharge");
            }
        }
        public string SupplierInvNo {
            get { return this._SupplierInvNo; }
            set {
                if (string.Equals(this._SupplierInvNo, value, StringComparison.Ordinal))
                    return;
                this._SupplierInvNo = value;
                this.NotifyPropertyChanged("SupplierInvNo");
            }
        }
        public DateTime SupplierInvDate {
            get { return this._SupplierInvDate; }
            set {
                if (EqualityComparer<DateTime>.Default.Equals(this._SupplierInvDate, value))
                    return;
                this._SupplierInvDate = value;
                this.NotifyPropertyChanged("SupplierInvDate");
            }
        }
        public string TransportMode {
            get { return this._TransportMode; }
            set {
                if (string.Equals(this._TransportMode, value, StringComparison.Ordinal))
                    return;
                this._TransportMode = value;
                this.NotifyPropertyChanged("TransportMode");
            }
        }
        public string VehicleNo {
            get { return this._VehicleNo; }
            set {
                if (string.Equals(this._VehicleNo, value, StringComparison.Ordinal))
                    return;
                this._VehicleNo = value;
                this.NotifyPropertyChanged("VehicleNo");
            }
        }
        public string AdvanceReceiptNo {
            get { return this._AdvanceReceiptNo; }
            set {
                if (string.Equals(this._AdvanceReceiptNo, value, StringComparison.Ordinal))
                    return;
                this._AdvanceReceiptNo = value;
                this.NotifyPropertyChanged("AdvanceReceiptNo");
            }
        }
        public int BillId {
            get { return this._BillId; }
            set {
                if (this._BillId == value)
                    return;
                this._BillId = value;
                // BilledTo is raised because it is looked up by BillId; a listener that reads it
                // in response runs a fresh query.
                this.NotifyPropertyChanged("BilledTo");
                this.NotifyPropertyChanged("BillId");
            }
        }
        public decimal BasicAmount {
            get { return this._BasicAmount; }
            set {
                if (EqualityComparer<decimal>.Default.Equals(this._BasicAmount, value))
                    return;
                this._BasicAmount = value;
                // BasicAmount feeds only InvoiceValue; the item-based totals such as GrandTotal do
                // not read it.
                this.NotifyPropertyChanged("InvoiceValue");
                this.NotifyPropertyChanged("BasicAmount");
            }
        }
        public decimal Discount {
            get { return this._Discount; }
            set {
                if (EqualityComparer<decimal>.Default.Equals(this._Discount, value))
                    return;
                this._Discount = value;
                // InvoiceDiscount simply returns Discount, so both need a notification.
                this.NotifyPropertyChanged("InvoiceDiscount");
                this.NotifyPropertyChanged("InvoiceValue");
                this.NotifyPropertyChanged("Discount");
            }
        }
        public decimal CGST {
            get { return this._CGST; }
            set {
                if (EqualityComparer<decimal>.Default.Equals(this._CGST, value))
                    return;
                this._CGST = value;
                // The header CGST, SGST, IGST and Cess feed only InvoiceTaxes and InvoiceValue;
                // TotalCGST and the other Total names read item amounts instead, so they are not
                // raised here.
                this.NotifyPropertyChanged("InvoiceTaxes");
                this.NotifyPropertyChanged("InvoiceValue");
                this.NotifyPropertyChanged("CGST");
            }
        }
        public decimal SGST {
            get { return this._SGST; } 
            set {
                if (EqualityComparer<decimal>.Default.Equals(this._SGST, value))
                    return;
                this._SGST = value;
                this.NotifyPropertyChanged("InvoiceTaxes");
                this.NotifyPropertyChanged("InvoiceValue");
                this.NotifyPropertyChanged("SGST");
            }
        }
        public decimal IGST {
            get { return this._IGST; }
            set {
                if (EqualityComparer<decimal>.Default.Equals(this._IGST, value))
                    return;
                this._IGST = value;
                this.NotifyPropertyChanged("InvoiceTaxes");
                this.NotifyPropertyChanged("InvoiceValue");
                this.NotifyPropertyChanged("IGST");
            }
        }
        public decimal Cess {
            get { return this._Cess; }
            set {
                if (EqualityComparer<decimal>.Default.Equals(this._Cess, value))
                    return;
                this._Cess = value;
                this.NotifyPropertyChanged("InvoiceTaxes");
                this.NotifyPropertyChanged("InvoiceValue");
                this.NotifyPropertyChanged("Cess");
            }
        }
        public decimal HandlingCharge {
            get { return this._HandlingCharge; }
            set {
                if (EqualityComparer<decimal>.Default.Equals(this._HandlingCharge, value))
                    return;
                this._HandlingCharge = value;
                // The charge fields feed both paths: InvoiceValue through InvoiceCharges, and
                // GrandTotalIncludingCharges through the item-based total.
                this.NotifyPropertyChanged("InvoiceCharges");
                this.NotifyPropertyChanged("InvoiceValue");
                this.NotifyPropertyChanged("GrandTotalIncludingCharges");
                this.NotifyPropertyChanged("HandlingCharge");
            }
        }
        public decimal InsuranceCharge {
            get { return this._InsuranceCharge; }
            set {
                if (EqualityComparer<decimal>.Default.Equals(this._InsuranceCharge, value))
                    return;
                this._InsuranceCharge = value;
                this.NotifyPropertyChanged("InvoiceCharges");
                this.NotifyPropertyChanged("InvoiceValue");
                this.NotifyPropertyChanged("GrandTotalIncludingCharges");
                this.NotifyPropertyChanged("InsuranceCharge");
            }
        }
        public decimal OtherCharge {
            get { return this._OtherCharge; }
            set {
                if (EqualityComparer<decimal>.Default.Equals(this._OtherCharge, value))
                    return;
                this._OtherCharge = value;
                this.NotifyPropertyChanged("InvoiceCharges");
                this.NotifyPropertyChanged("InvoiceValue");
                this.NotifyPropertyChanged("GrandTotalIncludingCharges");
                this.NotifyPropertyChanged("OtherCharge");
            }
        }
        public decimal Rounding {
            get { return this._Rounding; }
            set {
                if (EqualityComparer<decimal>.Default.Equals(this._Rounding, value))
                    return;
                this._Rounding = value;
                this.NotifyPropertyChanged("InvoiceCharges");
                this.NotifyPropertyChanged("InvoiceValue");
                this.NotifyPropertyChanged("GrandTotalIncludingCharges");
                this.NotifyPropertyChanged("Rounding");
            }
        }
        public decimal ReverseCGST {
            get { return this._ReverseCGST; }
            set {
                if (EqualityComparer<decimal>.Default.Equals(this._ReverseCGST, value))
                    return;
                this._ReverseCGST = value;
                // Reverse amounts are subtracted in both InvoiceTaxes and TotalCGST, so every
                // total on both paths that depends on them is raised.
                this.NotifyPropertyChanged("InvoiceTaxes");
                this.NotifyPropertyChanged("InvoiceValue");
                this.NotifyPropertyChanged("TotalCGST");
                this.NotifyPropertyChanged("TotalTax");
                this.NotifyPropertyChanged("GrandTotal");
                this.NotifyPropertyChanged("GrandTotalIncludingCharges");
                this.NotifyPropertyChanged("ReverseCGST");
            }
        }
        public decimal ReverseSGST {
            get { return this._ReverseSGST; }
            set {
                if (EqualityComparer<decimal>.Default.Equals(this._ReverseSGST, value))
                    return;
                this._ReverseSGST = value;
                this.NotifyPropertyChanged("InvoiceTaxes");
                this.NotifyPropertyChanged("InvoiceValue");
                this.NotifyPropertyChanged("TotalSGST");
                this.NotifyPropertyChanged("TotalTax");
                this.NotifyPropertyChanged("GrandTotal");
                this.NotifyPropertyChanged("GrandTotalIncludingCharges");
                this.NotifyPropertyChanged("ReverseSGST");
            }
        }
        public decimal ReverseIGST {
            get { return this._ReverseIGST; }
            set {
                if (EqualityComparer<decimal>.Default.Equals(this._ReverseIGST, value))
                    return;
                this._ReverseIGST = value;
                this.NotifyPropertyChanged("InvoiceTaxes");
                this.NotifyPropertyChanged("InvoiceValue");
                this.NotifyPropertyChanged("TotalIGST");
                this.NotifyPropertyChanged("TotalTax");
                this.NotifyPropertyChanged("GrandTotal");
                this.NotifyPropertyChanged("GrandTotalIncludingCharges");
                this.NotifyPropertyChanged("ReverseIGST");
            }
        }
        public decimal ReverseCess {
            get { return this._ReverseCess; }
            set {
                if (EqualityComparer<decimal>.Default.Equals(this._ReverseCess, value))
                    return;
                this._ReverseCess = value;
                this.NotifyPropertyChanged("InvoiceTaxes");
                this.NotifyPropertyChanged("InvoiceValue");
                this.NotifyPropertyChanged("TotalCess");
                this.NotifyPropertyChanged("TotalTax");
                this.NotifyPropertyChanged("GrandTotal");
                this.NotifyPropertyChanged("GrandTotalIncludingCharges");
                this.NotifyPropertyChanged("ReverseCess");
            }
        }
        public string ERNo {
            get { return this._ERNo; }
            set {
                if (string.Equals(this._ERNo, value, StringComparison.Ordinal))
                    return;
                this._ERNo = value;
                this.NotifyPropertyChanged("ERNo");
            }
        }
        public DateTime PayByDate {
            get { return this._PayByDate; }
            set {
                if (EqualityComparer<DateTime>.Default.Equals(this._PayByDate, value))
                    return;
                this._PayByDate = value;
                this.NotifyPropertyChanged("PayByDate");
            }
        }
        public int UserId {
            get { return this._UserId; }
            set {
                if (this._UserId == value)
                    return;
                this._UserId = value;
                this.NotifyPropertyChanged("UserId");
            }
        }
        public int Status {
            get { return this._Status; }
            set {
                if (this._Status == value)
                    return;
                this._Status = value;
                this.NotifyPropertyChanged("Status");
            }
        }
        public ObservableCollection<PurchaseDetails> Item {
            get { return _Item; }
            set {
                // This is a reference comparison; assigning the same collection again does
                // nothing, while a different collection with equal contents still replaces the
                // current one and attaches a new handler.
                if (object.Equals(this._Item, value))
                    return;
                this._Item = value;
                // ObservableCollection raises CollectionChanged only when items are added,
                // removed, replaced, moved or cleared. An edit to a property of an existing item
                // does not raise it, so the totals are not notified in that case.
                this._Item.CollectionChanged += (s, e) => {
                    // This selects the properties with no setter whose type is public: BilledTo
                    // and every Invoice and Total property. Because BilledTo is included, a
                    // listener that reads it on each collection change triggers a database query.
                    foreach (var property in this.GetType().GetProperties().Where(a => a.PropertyType.IsPublic && !a.CanWrite)) {
                        this.NotifyPropertyChanged(property.Name);
                    }
                };
                // These names are raised once, at assignment.
                this.NotifyPropertyChanged("TotalItems");
                this.NotifyPropertyChanged("TotalQuantity");
                this.NotifyPropertyChanged("TotalDiscount");
                this.NotifyPropertyChanged("TotalSubTotal");
                this.NotifyPropertyChanged("GrandTotal");
                this.NotifyPropertyChanged("GrandTotalIncludingCharges");
                this.NotifyPropertyChanged("TotalCGST");
                this.NotifyPropertyChanged("TotalTax");
                this.NotifyPropertyChanged("TotalSGST");
                this.NotifyPropertyChanged("TotalIGST");
                this.NotifyPropertyChanged("TotalCess");
                this.NotifyPropertyChanged("Item");
            }
        }

        /// <summary>
        /// With an empty Item, every item-based total reads 0 on a new instance.
        /// </summary>
        public Purchases() {
            // Set through Item so its change handler is attached; nothing listens yet.
            this.Item = new ObservableCollection<PurchaseDetails>();
        }
        /// <summary>
        /// Each read runs a query for the row whose Id equals BillId, because nothing is cached. If
        /// no row matches, a new empty Accounts is returned, so callers never receive null. BillId
        /// is an int, so the concatenated text is only digits and an optional minus sign.
        /// </summary>
        public Accounts BilledTo {
            get { var record = Database.Query("SELECT * FROM Accounts WHERE Id=" + this.BillId).FirstOrDefault(); if (record == null) return new Accounts(); return Accounts.GetData(record); }
        }
        public decimal InvoiceDiscount {
            get { return this.Discount; }
        }
        public decimal InvoiceTaxes {
            // Example: CGST 90, SGST 90, IGST 0 and Cess 0, with ReverseCGST 90 and ReverseSGST
            // 90, give 180 - 180 = 0.
            get { return this.CGST + this.SGST + this.IGST + this.Cess - (this.ReverseCGST + this.ReverseSGST + this.ReverseIGST + this.ReverseCess); }
        }
        public decimal InvoiceCharges {
            get { return this.HandlingCharge + this.InsuranceCharge + this.OtherCharge + this.Rounding; }
        }
        public decimal InvoiceValue {
            // Example: BasicAmount 1000, Discount 50, InvoiceTaxes 180 and InvoiceCharges 10 give
            // 1000 - 50 + 180 + 10 = 1140.
            get { return this.BasicAmount - this.Discount + this.InvoiceTaxes + this.InvoiceCharges; }
        }
        public decimal TotalItems {
            // The item count is returned as a decimal, matching the other totals.
            get { return this.Item.Count; }
        }
        public decimal TotalQuantity {
            get { return this.Item.Sum(a => a.Quantity); }
        }
        public decimal TotalDiscount {
            get { return this.Item.Sum(a => a.Discount); }
        }
        public decimal TotalSubTotal {
            // Example: an item with Quantity 2, Rate 100 and Discount 10 contributes 2 × 100 - 10
            // = 190; an empty list gives 0.
            get { return this.Item.Sum(a => (a.Quantity * a.Rate) - a.Discount); }
        }
        public decimal TotalCGST {
            // Item CGST amounts are summed, and the invoice-level ReverseCGST is subtracted once,
            // not per item. With no items, the result is -ReverseCGST.
            get { return this.Item.Sum(a => a.CGSTAmount) - this.ReverseCGST; }
        }
        public decimal TotalSGST {
            get { return this.Item.Sum(a => a.SGSTAmount) - this.ReverseSGST; }
        }
        public decimal TotalIGST {
            get { return this.Item.Sum(a => a.IGSTAmount) - this.ReverseIGST; }
        }
        public decimal TotalCess {
            get { return this.Item.Sum(a => a.CessAmount) - this.ReverseCess; }
        }
        public decimal TotalTax {
            get { return this.TotalCGST + this.TotalSGST + this.TotalIGST + this.TotalCess; }
        }
        public decimal GrandTotal {
            // This is the item-based counterpart of InvoiceValue: line subtotals plus net item
            // taxes, with no part of BasicAmount, Discount or the header tax fields.
            get { return this.TotalSubTotal + this.TotalTax; }
        }
        public decimal GrandTotalIncludingCharges {
            // Example: GrandTotal 1180 and InvoiceCharges 10 give 1190.
            get { return this.GrandTotal + this.InvoiceCharges; }
        }
        /// <summary>
        /// Returns one more than the highest InvoiceNo stored for the given series, and does not
        /// read the instance's own fields. Example: if the highest stored number is 41, the result
        /// is 42. If the series has no rows, the result is 1.
        /// </summary>
        public int NewInvoiceNumber(string Series) {
            int maxInvoiceNo = 0;
            // Single quotes in the series are doubled so the value stays inside the SQL string
            // literal. Rows are ordered by InvoiceNo descending, so the first row holds the
            // maximum.
            var record = Database.Query(string.Format("SELECT TOP 1 InvoiceNo FROM Purchases WHERE Series='{0}' ORDER BY InvoiceNo DESC", Series == null ? null : Series.Replace("'", "''"))).FirstOrDefault();
            // If parsing fails, TryParse sets maxInvoiceNo to 0, so the method returns 1, the same
            // as for an empty series.
            if (record != null)
                int.TryParse(record[0].ToString(), out maxInvoiceNo);
            return maxInvoiceNo + 1;
        }
        /// <summary>
        /// Builds a Purchases from one row by direct casts. A NULL column arrives as DBNull, and
        /// casting it to int, decimal, DateTime or string throws InvalidCastException. Item stays
        /// the empty collection made by the constructor, so the item-based totals read 0 until
        /// items are assigned.
        /// </summary>
        public static Purchases GetData(System.Data.IDataRecord record) {
            return new Purchases() {
                Id = (int)record["Id"],
                Series = (string)record["Series"],
                InvoiceNo = (int)record["InvoiceNo"],
                InvoiceDate = (DateTime)record["InvoiceDate"],
                PaymentMode = (int)record["PaymentMode"],
                InterstateSale = (int)record["InterstateSale"],
                ReverseCharge = (int)record["ReverseCharge"],
                SupplierInvNo = (string)record["SupplierInvNo"],
                SupplierInvDate = (DateTime)record["SupplierInvDate"],
                TransportMode = (string)record["TransportMode"],
                VehicleNo = (string)record["VehicleNo"],
                AdvanceReceiptNo = (string)record["AdvanceReceiptNo"],
                BillId = (int)record["BillId"],                                               
                BasicAmount = (decimal)record["BasicAmount"],
                Discount = (decimal)record["Discount"],
                CGST = (decimal)record["CGST"],
                SGST = (decimal)record["SGST"],
                IGST = (decimal)record["IGST"],
                Cess = (decimal)record["Cess"],
                HandlingCharge = (decimal)record["HandlingCharge"],
                InsuranceCharge = (decimal)record["InsuranceCharge"],
                OtherCharge = (decimal)record["OtherCharge"],
                Rounding = (decimal)record["Rounding"],
                ReverseCGST = (decimal)record["ReverseCGST"],
                ReverseSGST = (decimal)record["ReverseSGST"],
                ReverseIGST = (decimal)record["ReverseIGST"],
                ReverseCess = (decimal)record["ReverseCess"],
                ERNo = (string)record["ERNo"],
                PayByDate = (DateTime)record["PayByDate"],
                UserId = (int)record["UserId"],
                Status = (int)record["Status"],
            };
        }

        /// <summary>
        /// Virtual so that a derived class can change how notifications are raised. Every setter
        /// and the Item collection handler go through this method.
        /// </summary>
        public virtual void NotifyPropertyChanged(string propertyName) {
            // The handler is copied to a local so that an unsubscribe made between the null check
            // and the call cannot leave a null delegate to invoke.
            PropertyChangedEventHandler propertyChanged = PropertyChanged;
            if(propertyChanged != null)
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }        
    }
}

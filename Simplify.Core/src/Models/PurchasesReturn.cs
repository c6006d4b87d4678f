/*
 * Holds one purchase return: its header fields, its line items in Item, and totals derived from
 * both. It raises PropertyChanged so bound views refresh. Each setter ignores an unchanged value,
 * then notifies its own name plus the computed totals that read it. Two total chains run side by
 * side: the Invoice* properties use header amounts, while the Total* and GrandTotal* properties
 * sum the items and subtract the header's reverse taxes. GetData builds an instance from a data
 * record, NewInvoiceNumber asks the database for the next number in a series, and BilledTo
 * resolves BillId through an account list shared by all instances.
 */
using Simplify.Core.DataHelpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Simplify.Core.Models
{
    public class PurchasesReturn : IBaseClass, INotifyPropertyChanged
    {
        private int _id;
        private string _series;
        private int _invoiceNo;
        private DateTime _invoiceDate;
        private int _paymentMode;
        private int _InterstateSale;
        private int _reverseCharge;
        private string _originalInvNo;
        private DateTime _originalInvDate;
        private string _transportMode;
        private string _vehicleNo;
        private string _advanceReceiptNo;
        private int _billId;
        private decimal _basicAmount;
        private decimal _discount;
        private decimal _cGST;
        private decimal _sGST;
        private decimal _iGST;
        private decimal _cess;
        private decimal _handlingCharge;
        private decimal _insuranceCharge;
        private decimal _otherCharge;
        private decimal _rounding;
        private decimal _reverseCGST;
        private decimal _reverseSGST;
        private decimal _reverseIGST;
        private decimal _reverseCess;
        private string _eRNo;
        private DateTime _payByDate;
        private int _userId;
        private int _status;

        /// <summary>
        /// Starts as a non-null empty delegate, so the constructor's handler and the InterstateSale
        /// setter can invoke it without a null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
        public PurchasesReturn()
        {
            // Any add, remove, replace, move or reset in Item raises PropertyChanged for every
            // public read-only property, which includes BilledTo and every computed total. Editing
            // an existing item's own values does not raise CollectionChanged, so it refreshes
            // nothing here.
            Item = new ObservableCollection<PurchaseReturnDetails>();
            Item.CollectionChanged += (s, e) =>
            {
                foreach (var pi in GetType().GetProperties().Where(a => a.PropertyType.IsPublic && !a.CanWrite))
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(pi.Name));
                }
                return;
            };
            // The account list is static and is loaded by the first instance built. Later
            // instances reuse it, and BilledTo reloads it when a lookup misses.
            if (accounts == null)
                accounts = new ObservableCollection<Accounts>(Database.GetList<Accounts>());
        }
        /// <summary>
        /// Like every setter here, it returns early on an equal value, so reassigning the same
        /// value raises no event.
        /// </summary>
        public int Id
        {
            get => _id;
            set
            {
                if (_id == value) return;
                _id = value;
                NotifyPropertyChanged("Id");
            }
        }
        public string Series
        {
            get => _series;
            set
            {
                // Strings compare ordinally, so a change in letter case alone still counts as a
                // change and notifies.
                if (string.Equals(_series, value, StringComparison.Ordinal)) return;
                _series = value;
                NotifyPropertyChanged("Series");
            }
        }
        public int InvoiceNo
        {
            get => _invoiceNo;
            set
            {
                if (_invoiceNo == value) return;
                _invoiceNo = value;
                NotifyPropertyChanged("InvoiceNo");
            }
        }
        public DateTime InvoiceDate
        {
            get => _invoiceDate;
            set
            {
                if (EqualityComparer<DateTime>.Default.Equals(_invoiceDate, value)) return;
                _invoiceDate = value;
                NotifyPropertyChanged("InvoiceDate");
            }
        }
        public int PaymentMode
        {
            get => _paymentMode;
            set
            {
                if (_paymentMode == value) return;
                _paymentMode = value;
                NotifyPropertyChanged("PaymentMode");
            }
        }
        public int InterstateSale
        {
            get => _InterstateSale;
            set
            {
                // An unchanged value neither notifies nor remaps the taxes below.
                if (value == _InterstateSale)
                    return;
                _InterstateSale = value;
                NotifyPropertyChanged("InterstateSale");
                // Moves each item's tax between the split and the combined form. Setting 0 turns
                // half of IGST into each of CGST and SGST, and a non-zero value puts CGST + SGST
                // into IGST. An item at CGST 9, SGST 9, IGST 0 becomes 0, 0, 18, and setting 0
                // again restores 9, 9, 0.
                foreach (var item in Item)
                {
                    // All three are read before any is written, because the writes below overwrite
                    // values the other lines need.
                    decimal cgst = item.CGST;
                    decimal sgst = item.SGST;
                    decimal igst = item.IGST;

                    // Any value other than 0 is treated as interstate.
                    item.CGST = _InterstateSale == 0 ? igst / 2 : 0;
                    item.SGST = _InterstateSale == 0 ? igst / 2 : 0;
                    // The side being zeroed is not carried over. Going to 0 replaces any existing
                    // CGST and SGST with half of IGST, and going to non-zero discards any existing
                    // IGST.
                    item.IGST = _InterstateSale == 0 ? 0 : cgst + sgst;

                    // These run inside the loop, once per item, and not at all when Item is empty,
                    // as it is while GetData fills a new instance.
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(TotalCGST)));
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(TotalSGST)));
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(TotalIGST)));
                }
            }
        }
        public int ReverseCharge
        {
            get => _reverseCharge;
            set
            {
                if (_reverseCharge == value) return;
                _reverseCharge = value;
                NotifyPropertyChanged("ReverseCharge");
            }
        }
        public string OriginalInvNo
        {
            get => _originalInvNo;
            set
            {
                if (string.Equals(_originalInvNo, value, StringComparison.Ordinal)) return;
                _originalInvNo = value;
                NotifyPropertyChanged("OriginalInvNo");
            }
        }
        public DateTime OriginalInvDate
        {
            get => _originalInvDate;
            set
            {
                if (EqualityComparer<DateTime>.Default.Equals(_originalInvDate, value)) return;
                _originalInvDate = value;
                NotifyPropertyChanged("OriginalInvDate");
            }
        }
        public string TransportMode
        {
            get => _transportMode;
            set
            {
                if (string.Equals(_transportMode, value, StringComparison.Ordinal)) return;
                _transportMode = value;
                NotifyPropertyChanged("TransportMode");
            }
        }
        public string VehicleNo
        {
            get => _vehicleNo;
            set
            {
                if (string.Equals(_vehicleNo, value, StringComparison.Ordinal)) return;
                _vehicleNo = value;
                NotifyPropertyChanged("VehicleNo");
            }
        }
        public string AdvanceReceiptNo
        {
            get => _advanceReceiptNo;
            set
            {
                if (string.Equals(_advanceReceiptNo, value, StringComparison.Ordinal)) return;
                _advanceReceiptNo = value;
                NotifyPropertyChanged("AdvanceReceiptNo");
            }
        }
        public int BillId
        {
            get => _billId;
            set
            {
                if (_billId == value) return;
                _billId = value;
                // BilledTo is looked up from BillId, so it is notified along with it.
                NotifyPropertyChanged("BilledTo");
                NotifyPropertyChanged("BillId");
            }
        }
        public decimal BasicAmount
        {
            get => _basicAmount;
            set
            {
                if (EqualityComparer<decimal>.Default.Equals(_basicAmount, value)) return;
                _basicAmount = value;
                NotifyPropertyChanged("InvoiceValue");
                NotifyPropertyChanged("BasicAmount");
            }
        }
        public decimal Discount
        {
            get => _discount;
            set
            {
                if (EqualityComparer<decimal>.Default.Equals(_discount, value)) return;
                _discount = value;
                // The header discount feeds only InvoiceDiscount and InvoiceValue; the item-based
                // totals use each item's own discount.
                NotifyPropertyChanged("InvoiceDiscount");
                NotifyPropertyChanged("InvoiceValue");
                NotifyPropertyChanged("Discount");
            }
        }
        public decimal CGST
        {
            get => _cGST;
            set
            {
                if (EqualityComparer<decimal>.Default.Equals(_cGST, value)) return;
                _cGST = value;
                // Header taxes feed only InvoiceTaxes and InvoiceValue; TotalCGST and the other
                // item-based totals never read them.
                NotifyPropertyChanged("InvoiceTaxes");
                NotifyPropertyChanged("InvoiceValue");
                NotifyPropertyChanged("CGST");
            }
        }
        public decimal SGST
        {
            get => _sGST;
            set
            {
                if (EqualityComparer<decimal>.Default.Equals(_sGST, value)) return;
                _sGST = value;
                NotifyPropertyChanged("InvoiceTaxes");
                NotifyPropertyChanged("InvoiceValue");
                NotifyPropertyChanged("SGST");
            }
        }
        public decimal IGST
        {
            get => _iGST;
            set
            {
                if (EqualityComparer<decimal>.Default.Equals(_iGST, value)) return;
                _iGST = value;
                NotifyPropertyChanged("InvoiceTaxes");
                NotifyPropertyChanged("InvoiceValue");
                NotifyPropertyChanged("IGST");
            }
        }
        public decimal Cess
        {
            get => _cess;
            set
            {
                if (EqualityComparer<decimal>.Default.Equals(_cess, value)) return;
                _cess = value;
                NotifyPropertyChanged("InvoiceTaxes");
                NotifyPropertyChanged("InvoiceValue");
                NotifyPropertyChanged("Cess");
            }
        }
        public decimal HandlingCharge
        {
            get => _handlingCharge;
            set
            {
                if (EqualityComparer<decimal>.Default.Equals(_handlingCharge, value)) return;
                _handlingCharge = value;
                // Charges belong to both chains: InvoiceValue adds them through InvoiceCharges,
                // and GrandTotalIncludingCharges adds them to the item-based GrandTotal.
                NotifyPropertyChanged("InvoiceCharges");
                NotifyPropertyChanged("InvoiceValue");
                NotifyPropertyChanged("GrandTotalIncludingCharges");
                NotifyPropertyChanged("HandlingCharge");
            }
        }
        public decimal InsuranceCharge
        {
            get => _insuranceCharge;
            set
            {
                if (EqualityComparer<decimal>.Default.Equals(_insuranceCharge, value)) return;
                _insuranceCharge = value;
                NotifyPropertyChanged("InvoiceCharges");
                NotifyPropertyChanged("InvoiceValue");
                NotifyPropertyChanged("GrandTotalIncludingCharges");
                NotifyPropertyChanged("InsuranceCharge");
            }
        }
        public decimal OtherCharge
        {
            get => _otherCharge;
            set
            {
                if (EqualityComparer<decimal>.Default.Equals(_otherCharge, value)) return;
                _otherCharge = value;
                NotifyPropertyChanged("InvoiceCharges");
                NotifyPropertyChanged("InvoiceValue");
                NotifyPropertyChanged("GrandTotalIncludingCharges");
                NotifyPropertyChanged("OtherCharge");
            }
        }
        public decimal Rounding
        {
            get => _rounding;
            set
            {
                if (EqualityComparer<decimal>.Default.Equals(_rounding, value)) return;
                _rounding = value;
                NotifyPropertyChanged("InvoiceCharges");
                NotifyPropertyChanged("InvoiceValue");
                NotifyPropertyChanged("GrandTotalIncludingCharges");
                NotifyPropertyChanged("Rounding");
            }
        }

        /// <summary>
        /// Reverse taxes are subtracted in both chains, from InvoiceTaxes and from TotalCGST, so
        /// every total that reads either one is notified here.
        /// </summary>
        public decimal ReverseCGST
        {
            get => _reverseCGST;
            set
            {
                if (EqualityComparer<decimal>.Default.Equals(_reverseCGST, value)) return;
                _reverseCGST = value;
                NotifyPropertyChanged("InvoiceTaxes");
                NotifyPropertyChanged("InvoiceValue");
                NotifyPropertyChanged("TotalCGST");
                NotifyPropertyChanged("TotalTax");
                NotifyPropertyChanged("GrandTotal");
                NotifyPropertyChanged("GrandTotalIncludingCharges");
                NotifyPropertyChanged("ReverseCGST");
            }
        }
        public decimal ReverseSGST
        {
            get => _reverseSGST;
            set
            {
                if (EqualityComparer<decimal>.Default.Equals(_reverseSGST, value)) return;
                _reverseSGST = value;
                NotifyPropertyChanged("InvoiceTaxes");
                NotifyPropertyChanged("InvoiceValue");
                NotifyPropertyChanged("TotalSGST");
                NotifyPropertyChanged("TotalTax");
                NotifyPropertyChanged("GrandTotal");
                NotifyPropertyChanged("GrandTotalIncludingCharges");
                NotifyPropertyChanged("ReverseSGST");
            }
        }
        public decimal ReverseIGST
        {
            get => _reverseIGST;
            set
            {
                if (EqualityComparer<decimal>.Default.Equals(_reverseIGST, value)) return;
                _reverseIGST = value;
                NotifyPropertyChanged("InvoiceTaxes");
                NotifyPropertyChanged("InvoiceValue");
                NotifyPropertyChanged("TotalIGST");
                NotifyPropertyChanged("TotalTax");
                NotifyPropertyChanged("GrandTotal");
                NotifyPropertyChanged("GrandTotalIncludingCharges");
                NotifyPropertyChanged("ReverseIGST");
            }
        }
        public decimal ReverseCess
        {
            get => _reverseCess;
            set
            {
                if (EqualityComparer<decimal>.Default.Equals(_reverseCess, value)) return;
                _reverseCess = value;
                NotifyPropertyChanged("InvoiceTaxes");
                NotifyPropertyChanged("InvoiceValue");
                NotifyPropertyChanged("TotalCess");
                NotifyPropertyChanged("TotalTax");
                NotifyPropertyChanged("GrandTotal");
                NotifyPropertyChanged("GrandTotalIncludingCharges");
                NotifyPropertyChanged("ReverseCess");
            }
        }
        public string ERNo
        {
            get => _eRNo;
            set
            {
                if (string.Equals(_eRNo, value, StringComparison.Ordinal)) return;
                _eRNo = value;
                NotifyPropertyChanged("ERNo");
            }
        }
        public DateTime PayByDate
        {
            get => _payByDate;
            set
            {
                if (EqualityComparer<DateTime>.Default.Equals(_payByDate, value)) return;
                _payByDate = value;
                NotifyPropertyChanged("PayByDate");
            }
        }
        public int UserId
        {
            get => _userId;
            set
            {
                if (_userId == value) return;
                _userId = value;
                NotifyPropertyChanged("UserId");
            }
        }
        public int Status
        {
            get => _status;
            set
            {
                if (_status == value) return;
                _status = value;
                NotifyPropertyChanged("Status");
            }
        }
        /// <summary>
        /// This is a public field, so the constructor's GetProperties scan does not list it.
        /// Assigning a new collection would leave the CollectionChanged handler on the old one, so
        /// change its contents instead.
        /// </summary>
        public ObservableCollection<PurchaseReturnDetails> Item;
        /// <summary>
        /// Shared by every instance, and replaced as a whole whenever BilledTo misses.
        /// </summary>
        private static ObservableCollection<Accounts> accounts;
        public Accounts BilledTo
        {
            get
            {
                // Searches the cached list first. When no account has this BillId, it reloads the
                // whole list from the database and searches once more, returning null if the id is
                // still absent. Each miss costs a full reload.
                var account = accounts.Where(a => a.Id == BillId).FirstOrDefault();
                if (account == null)
                {
                    accounts = new ObservableCollection<Accounts>(Database.GetList<Accounts>());
                    return accounts.Where(a => a.Id == BillId).FirstOrDefault();
                }
                return account;
            }
        }

        public decimal InvoiceDiscount => Discount;
        /// <summary>
        /// Header taxes less header reverse taxes: CGST 90, SGST 90, IGST 0 and Cess 0 with no
        /// reverse amounts gives 180.
        /// </summary>
        public decimal InvoiceTaxes => CGST + SGST + IGST + Cess - (ReverseCGST + ReverseSGST + ReverseIGST + ReverseCess);
        public decimal InvoiceCharges => HandlingCharge + InsuranceCharge + OtherCharge + Rounding;
        /// <summary>
        /// With BasicAmount 1000, Discount 50, InvoiceTaxes 180 and InvoiceCharges 10, this is 1000
        /// - 50 + 180 + 10 = 1140.
        /// </summary>
        public decimal InvoiceValue => BasicAmount - Discount + InvoiceTaxes + InvoiceCharges;
        public decimal TotalItems => Item.Count;
        public decimal TotalQuantity => Item.Sum(a => a.Quantity);
        public decimal TotalDiscount => Item.Sum(a => a.Discount);
        /// <summary>
        /// Per item, quantity times rate less that item's discount: quantity 2 at rate 100 with
        /// discount 10 adds 190.
        /// </summary>
        public decimal TotalSubTotal => Item.Sum(a => a.Quantity * a.Rate - a.Discount);
        /// <summary>
        /// Sums each item's CGSTAmount and subtracts the header ReverseCGST, so a reverse amount
        /// stored on the header lowers the item-based tax.
        /// </summary>
        public decimal TotalCGST => Item.Sum(a => a.CGSTAmount) - ReverseCGST;
        public decimal TotalSGST => Item.Sum(a => a.SGSTAmount) - ReverseSGST;
        public decimal TotalIGST => Item.Sum(a => a.IGSTAmount) - ReverseIGST;
        public decimal TotalCess => Item.Sum(a => a.CessAmount) - ReverseCess;
        public decimal TotalTax => TotalCGST + TotalSGST + TotalIGST + TotalCess;
        /// <summary>
        /// Built from items only: the subtotal plus net taxes, with header BasicAmount and Discount
        /// not involved. GrandTotalIncludingCharges then adds the header charges.
        /// </summary>
        public decimal GrandTotal => TotalSubTotal + TotalTax;
        public decimal GrandTotalIncludingCharges => GrandTotal + InvoiceCharges;
        /// <summary>
        /// Returns one more than the highest InvoiceNo stored for the given series, or 1 when there
        /// are no rows or the value does not parse; a highest of 41 gives 42. The parameter hides
        /// the Series property, so the instance's own series is not used. Nothing is reserved, so
        /// two calls before a save return the same number.
        /// </summary>
        public int NewInvoiceNumber(string Series)
        {
            int invNo = 0;
            // Single quotes are doubled so the text stays inside the quoted SQL literal.
            string safeSeries = Series?.Replace("'", "''");
            var data = Database.Query($"SELECT TOP 1 InvoiceNo FROM PurchasesReturn WHERE Series='{safeSeries}' ORDER BY InvoiceNo DESC").FirstOrDefault();
            if (data != null)
                int.TryParse(data[0].ToString(), out invNo);
            return ++invNo;
        }

        /// <summary>
        /// Maps one row to an instance through the setters. Every column must be present and
        /// non-null, because a DBNull value fails its cast with InvalidCastException.
        /// InterstateSale is set while Item is still empty, so stored item taxes are not remapped
        /// on load, and items are not filled here.
        /// </summary>
        public static PurchasesReturn GetData(System.Data.IDataRecord record)
        {
            return new PurchasesReturn()
            {
                Id = (int)record["Id"],
                Series = (string)record["Series"],
                InvoiceNo = (int)record["InvoiceNo"],
                InvoiceDate = (DateTime)record["InvoiceDate"],
                PaymentMode = (int)record["PaymentMode"],
                InterstateSale = (int)record["InterstateSale"],
                ReverseCharge = (int)record["ReverseCharge"],
                OriginalInvNo = (string)record["OriginalInvNo"],
                OriginalInvDate = (DateTime)record["OriginalInvDate"],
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
        /// Copies the event to a local before checking it, so a handler removed between the check
        /// and the call cannot leave a null to invoke.
        /// </summary>
        public virtual void NotifyPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

/*
 * An abstract line model that views bind to, where each stored field's setter also raises change
 * events for every computed value read from it. Views then re-read the amounts without any being
 * stored. Product details (name, batch, expiry) are found by ItemsId in one static item list
 * shared by all lines. That list is loaded by the first constructor and reloaded whenever an id is
 * not in it. Subclasses add their invoice id and build themselves from a data row by setting that
 * id and then calling Fill.
 */
using Simplify.Core.DataHelpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;

namespace Simplify.Core.Models
{
    /// <summary>
    /// One line of a sale, purchase or return invoice, bound to views; each kind adds the id of its
    /// invoice. Tax rates are held as percentages, and every derived amount is computed on read
    /// rather than stored.
    /// </summary>
    public abstract class InvoiceLine : INotifyPropertyChanged
    {
        private int _id;
        private int _ItemsId;
        private string _Description;
        private decimal _Quantity;
        private decimal _Rate;
        private decimal _Discount;
        private decimal _CGST;
        private decimal _SGST;
        private decimal _IGST;
        private decimal _Cess;
        private string _SerialNo;
        /// <summary>
        /// Shared by every instance and filled by the first constructor call in the process;
        /// Product reads it again when a product added later is not in it.
        /// </summary>
        private static ObservableCollection<Items> items;

        /// <summary>
        /// Reads the item whose Id equals ItemsId, reloading the shared list first if no entry
        /// matches. If the item is still absent after the reload, the result is null. An ItemsId
        /// with no item, such as 0 on a new line, reloads the whole list on every read.
        /// </summary>
        private Items Product
        {
            get
            {
                // Replaces the static collection, so every line, not only this one, sees the
                // reloaded list from then on.
                if (!items.Any(a => a.Id == ItemsId)) items = new ObservableCollection<Items>(Database.GetList<Items>());
                return items.Where(a => a.Id == ItemsId).FirstOrDefault();
            }
        }
        /// <summary>
        /// Starting with an empty delegate means PropertyChanged is never null, even before any
        /// view subscribes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
        protected InvoiceLine()
        {
            // Only the first line created in the process loads the list, and that first
            // construction needs the database to be reachable.
            if (items == null) items = new ObservableCollection<Items>(Database.GetList<Items>());
        }

        public int Id
        {
            get => _id;
            set
            {
                // An unchanged value raises no event, so assigning the same id again does not make
                // views refresh.
                if (_id == value) return;
                _id = value;
                NotifyPropertyChanged("Id");
            }
        }

        public int ItemsId
        {
            get => _ItemsId;
            set
            {
                if (_ItemsId == value) return;
                _ItemsId = value;
                // GoodService, ProductWithBatchNo, BatchNo and Expiry all read Product through
                // ItemsId, so each is announced as changed with it.
                NotifyPropertyChanged("GoodService");
                NotifyPropertyChanged("ProductWithBatchNo");
                NotifyPropertyChanged("BatchNo");
                NotifyPropertyChanged("Expiry");
                NotifyPropertyChanged("ItemsId");
            }
        }

        public string Description
        {
            get => _Description;
            set
            {
                if (string.Equals(_Description, value, StringComparison.Ordinal)) return;
                _Description = value;
                NotifyPropertyChanged("Description");
            }
        }

        public decimal Quantity
        {
            get => _Quantity;
            set
            {
                // Quantity, Rate and Discount all feed SubTotal, so each of these setters
                // announces SubTotal, every tax amount and TotalAmount before its own name.
                if (EqualityComparer<decimal>.Default.Equals(_Quantity, value)) return;
                _Quantity = value;
                NotifyPropertyChanged("SubTotal");
                NotifyPropertyChanged("CGSTAmount");
                NotifyPropertyChanged("TotalAmount");
                NotifyPropertyChanged("SGSTAmount");
                NotifyPropertyChanged("IGSTAmount");
                NotifyPropertyChanged("CessAmount");
                NotifyPropertyChanged("Quantity");
            }
        }

        public decimal Rate
        {
            get => _Rate;
            set
            {
                if (EqualityComparer<decimal>.Default.Equals(_Rate, value)) return;
                _Rate = value;
                NotifyPropertyChanged("SubTotal");
                NotifyPropertyChanged("CGSTAmount");
                NotifyPropertyChanged("TotalAmount");
                NotifyPropertyChanged("SGSTAmount");
                NotifyPropertyChanged("IGSTAmount");
                NotifyPropertyChanged("CessAmount");
                NotifyPropertyChanged("Rate");
            }
        }

        public decimal Discount
        {
            get => _Discount;
            set
            {
                if (EqualityComparer<decimal>.Default.Equals(_Discount, value)) return;
                _Discount = value;
                NotifyPropertyChanged("SubTotal");
                NotifyPropertyChanged("CGSTAmount");
                NotifyPropertyChanged("TotalAmount");
                NotifyPropertyChanged("SGSTAmount");
                NotifyPropertyChanged("IGSTAmount");
                NotifyPropertyChanged("CessAmount");
                NotifyPropertyChanged("Discount");
            }
        }

        public decimal CGST
        {
            get => _CGST;
            set
            {
                // A tax rate does not affect SubTotal, so only its own amount and TotalAmount are
                // announced. SGST, IGST and Cess follow the same pattern.
                if (EqualityComparer<decimal>.Default.Equals(_CGST, value)) return;
                _CGST = value;
                NotifyPropertyChanged("CGSTAmount");
                NotifyPropertyChanged("TotalAmount");
                NotifyPropertyChanged("CGST");
            }
        }

        public decimal SGST
        {
            get => _SGST;
            set
            {
                if (EqualityComparer<decimal>.Default.Equals(_SGST, value)) return;
                _SGST = value;
                NotifyPropertyChanged("SGSTAmount");
                NotifyPropertyChanged("TotalAmount");
                NotifyPropertyChanged("SGST");
            }
        }

        public decimal IGST
        {
            get => _IGST;
            set
            {
                if (EqualityComparer<decimal>.Default.Equals(_IGST, value)) return;
                _IGST = value;
                NotifyPropertyChanged("IGSTAmount");
                NotifyPropertyChanged("TotalAmount");
                NotifyPropertyChanged("IGST");
            }
        }

        public decimal Cess
        {
            get => _Cess;
            set
            {
                if (EqualityComparer<decimal>.Default.Equals(_Cess, value)) return;
                _Cess = value;
                NotifyPropertyChanged("CessAmount");
                NotifyPropertyChanged("TotalAmount");
                NotifyPropertyChanged("Cess");
            }
        }

        public string SerialNo
        {
            get => _SerialNo;
            set
            {
                if (string.Equals(_SerialNo, value, StringComparison.Ordinal)) return;
                _SerialNo = value;
                NotifyPropertyChanged("SerialNo");
            }
        }

        public string GoodService
        {
            get
            {
                // Finds the first stock entry whose Id equals ItemsId; null when there is none.
                return Product?.Name;
            }
        }
        public string ProductWithBatchNo
        {
            get
            {
                // As the product shows it. Example: "Syrup" with batch "B12" gives "Syrup - B12";
                // with no batch it gives "Syrup".
                return Product?.ProductWithBatchNo;
            }
        }
        public string BatchNo
        {
            get
            {
                return Product?.BatchNo;
            }
        }
        public DateTime Expiry
        {
            get
            {
                // Convert.ToDateTime of a null object gives DateTime.MinValue, so a line without a
                // product shows MinValue rather than throwing.
                return Convert.ToDateTime(Product?.Expiry);
            }
        }
        public decimal SubTotal
        {
            get
            {
                // Discount is an amount subtracted after the multiplication, not a percentage.
                // Example: 3 × 12.50 − 2.50 = 35.00.
                return (Quantity * Rate) - Discount;
            }
        }
        public decimal CGSTAmount
        {
            get
            {
                // Decimal Math.Round with no mode rounds a midpoint to the even digit. Example:
                // SubTotal 5.00 at 2.5 percent gives 0.125, which becomes 0.12, not 0.13. SGST,
                // IGST and Cess are rounded the same way.
                return Math.Round((SubTotal * (CGST) / 100), 2);
            }
        }
        public decimal SGSTAmount
        {
            get
            {
                return Math.Round((SubTotal * (SGST) / 100), 2);
            }
        }
        public decimal IGSTAmount
        {
            get
            {
                return Math.Round((SubTotal * (IGST) / 100), 2);
            }
        }
        public decimal CessAmount
        {
            get
            {
                return Math.Round((SubTotal * (Cess) / 100), 2);
            }
        }
        public decimal TotalAmount
        {
            get
            {
                // The total adds the separately rounded tax amounts. Example: SubTotal 35.00 with
                // CGST 9 and SGST 9 gives 3.15 + 3.15, so the total is 41.30.
                return (SubTotal + CGSTAmount + SGSTAmount + IGSTAmount + CessAmount);
            }
        }
        /// <summary>
        /// Fills the columns every line has from one database row. Every column must be non-null,
        /// since casting DBNull to int, decimal or string throws InvalidCastException.
        /// </summary>
        protected static T Fill<T>(T line, IDataRecord record) where T : InvoiceLine
        {
            // Values go through the setters rather than the fields, so each assignment raises its
            // change events. The subclass sets its own invoice id on the instance before passing
            // it in.
            line.Id = (int)record["Id"];
            line.ItemsId = (int)record["ItemsId"];
            line.Description = (string)record["Description"];
            line.Quantity = (decimal)record["Quantity"];
            line.Rate = (decimal)record["Rate"];
            line.Discount = (decimal)record["Discount"];
            line.CGST = (decimal)record["CGST"];
            line.SGST = (decimal)record["SGST"];
            line.IGST = (decimal)record["IGST"];
            line.Cess = (decimal)record["Cess"];
            line.SerialNo = (string)record["SerialNo"];
            return line;
        }

        /// <summary>
        /// Public and virtual, so subclasses and outside code can raise the event for any property
        /// name, including computed ones.
        /// </summary>
        public virtual void NotifyPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}

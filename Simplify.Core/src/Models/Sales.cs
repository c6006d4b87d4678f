/*
 * Models one sales invoice whose header figures and line items (SaleDetails) feed two sets of
 * read-only totals for display, and raises change notifications so bound views refresh. Header
 * setters store a value only when it differs, then raise PropertyChanged for the property and for
 * each computed property built from it. The Invoice* totals come from the header amounts alone,
 * while the Total* and GrandTotal figures sum the lines in Item and subtract the header's
 * reverse-charge amounts. BilledTo, ShippedTo and NewInvoiceNumber query the database on each
 * call, and GetData builds a sale from one data record through the same setters.
 */
namespace Simplify.Core.Models
{
	using System;
	using System.Collections.ObjectModel;
	using System.Data;
	using System.Linq;
	using System.ComponentModel;
	using System.Reflection;
	using Simplify.Core.DataHelpers;

	public class Sales : IBaseClass, INotifyPropertyChanged
	{
		/// <summary>
		/// Backing field for Item; the constructor sets it, so it is non-null unless null is
		/// assigned through the property.
		/// </summary>
		private ObservableCollection<SaleDetails> _Item;
		/// <summary>
		/// The change handler is attached to each collection assigned here, the constructor's
		/// included, so the totals follow the lines of whichever collection the sale holds.
		/// </summary>
		public ObservableCollection<SaleDetails> Item
		{
			get { return _Item; }
			// Assigning null throws a NullReferenceException when the handler is attached. The
			// handler fires only when lines are added, removed, replaced or cleared, not when a
			// field inside an existing line changes.
			set
			{
				_Item = value;
				_Item.CollectionChanged += (s, e) =>
				{
					// Picks the read-only properties with a public type, which are the computed
					// totals and also BilledTo and ShippedTo. A listener that re-reads those two
					// after any line change runs another database query for each.
					foreach (var prop in GetType().GetProperties().Where(a => a.PropertyType.IsPublic && !a.CanWrite))
					{
						NotifyPropertyChanged(prop.Name);
					}
				};
			}
		}

		public Sales()
		{
			// Goes through the setter so the constructor's collection also gets the change
			// handler.
			Item = new ObservableCollection<SaleDetails>();
		}

		public Accounts BilledTo
		{
			// The getter runs a new query on each read; nothing is cached. BillId is an int, so
			// the concatenated text is always a plain number.
			get
			{
				var item = Database.Query("SELECT * FROM Accounts WHERE Id=" + BillId).FirstOrDefault();
				// With no matching row, for example BillId 0 on a new sale, this returns an empty
				// Accounts rather than null, so bindings can read its members.
				if (item == null)
				{
					return new Accounts();
				}

				return Accounts.GetData(item);
			}
		}

		public Accounts ShippedTo
		{
			get
			{
				// Same lookup as BilledTo, keyed on ShippedId instead.
				var item = Database.Query("SELECT * FROM Accounts WHERE Id=" + ShippedId).FirstOrDefault();
				if (item == null)
				{
					return new Accounts();
				}

				return Accounts.GetData(item);
			}
		}

		#region Variables

		/// <summary>
		/// Backing fields for the stored columns. Writing these directly skips the change events
		/// that the computed totals depend on.
		/// </summary>
		private int _Id;
		private string _Series;
		private int _InvoiceNo;
		private DateTime _InvoiceDate;
		private DateTime _PayByDate;
		private int _PaymentMode;
		private int _InterstateSale;
		private int _ReverseCharge;
		private string _PONo;
		private DateTime _SuppliedOn;
		private string _TransportMode;
		private string _VehicleNo;
		private string _AdvanceReceiptNo;
		private int _BillId;
		private int _ShippedId;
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
		private int _UserId;
		private int _Status;
		#endregion
		#region Properties

		public int Id
		{
			get { return _Id; }
			set
			{
				if (_Id == value)
					return;

				_Id = value;
				NotifyPropertyChanged("Id");
			}
		}
		public string Series
		{
			get { return _Series; }
			set
			{
				// Ordinal comparison treats null and null as equal, so assigning null over null
				// raises no event.
				if (string.Equals(_Series, value, StringComparison.Ordinal))
					return;

				_Series = value;
				NotifyPropertyChanged("Series");
			}
		}
		public int InvoiceNo
		{
			get { return _InvoiceNo; }
			set
			{
				if (_InvoiceNo == value)
					return;

				_InvoiceNo = value;
				NotifyPropertyChanged("InvoiceNo");
			}
		}
		public DateTime InvoiceDate
		{
			get { return _InvoiceDate; }
			set
			{
				if (_InvoiceDate == value)
					return;

				_InvoiceDate = value;
				NotifyPropertyChanged("InvoiceDate");
			}
		}
		public DateTime PayByDate
		{
			get { return _PayByDate; }
			set
			{
				if (_PayByDate == value)
					return;

				_PayByDate = value;
				NotifyPropertyChanged("PayByDate");
			}
		}
		public int PaymentMode
		{
			get { return _PaymentMode; }
			set
			{
				if (_PaymentMode == value)
					return;

				_PaymentMode = value;
				NotifyPropertyChanged("PaymentMode");
			}
		}
		public int InterstateSale
		{
			get
			{
				return _InterstateSale;
			}
			set
			{
				// Any nonzero value counts as interstate in the re-split below, so changing from 1
				// to 2 still re-splits every line.
				if (value == _InterstateSale)
					return;
				_InterstateSale = value;
				NotifyPropertyChanged("InterstateSale");

				// The item taxes are re-split only when the value changes, each time starting from
				// the item's current CGST, SGST and IGST.
				foreach (var item in Item)
				{
					// The three values are read first because CGST and SGST are overwritten before
					// IGST is computed from them.
					var cgst = item.CGST;
					var sgst = item.SGST;
					var igst = item.IGST;

					// Example: a line with CGST 9, SGST 9, IGST 0 becomes 0, 0, 18 when set to 1,
					// and returns to 9, 9, 0 when set back to 0. An odd IGST such as 5 splits into
					// 2.5 and 2.5.
					item.CGST = _InterstateSale == 0 ? igst / 2 : 0;
					item.SGST = _InterstateSale == 0 ? igst / 2 : 0;
					item.IGST = _InterstateSale == 0 ? 0 : cgst + sgst;

					// These events are raised once per line, so none are raised when Item is
					// empty.
					NotifyPropertyChanged("TotalCGST");
					NotifyPropertyChanged("TotalSGST");
					NotifyPropertyChanged("TotalIGST");
				}
			}
		}
		public int ReverseCharge
		{
			get { return _ReverseCharge; }
			set
			{
				if (_ReverseCharge == value)
					return;

				_ReverseCharge = value;
				NotifyPropertyChanged("ReverseCharge");
			}
		}
		public string PONo
		{
			get { return _PONo; }
			set
			{
				if (string.Equals(_PONo, value, StringComparison.Ordinal))
					return;

				_PONo = value;
				NotifyPropertyChanged("PONo");
			}
		}
		public DateTime SuppliedOn
		{
			get { return _SuppliedOn; }
			set
			{
				if (_SuppliedOn == value)
					return;

				_SuppliedOn = value;
				NotifyPropertyChanged("SuppliedOn");
			}
		}
		public string TransportMode
		{
			get { return _TransportMode; }
			set
			{
				if (string.Equals(_TransportMode, value, StringComparison.Ordinal))
					return;

				_TransportMode = value;
				NotifyPropertyChanged("TransportMode");
			}
		}
		public string VehicleNo
		{
			get { return _VehicleNo; }
			set
			{
				if (string.Equals(_VehicleNo, value, StringComparison.Ordinal))
					return;

				_VehicleNo = value;
				NotifyPropertyChanged("VehicleNo");
			}
		}
		public string AdvanceReceiptNo
		{
			get { return _AdvanceReceiptNo; }
			set
			{
				if (string.Equals(_AdvanceReceiptNo, value, StringComparison.Ordinal))
					return;

				_AdvanceReceiptNo = value;
				NotifyPropertyChanged("AdvanceReceiptNo");
			}
		}
		public int BillId
		{
			get { return _BillId; }
			set
			{
				if (_BillId == value)
					return;

				_BillId = value;
				// BilledTo is derived from this id, so listeners are told to re-read it.
				NotifyPropertyChanged("BilledTo");
				NotifyPropertyChanged("BillId");
			}
		}
		public int ShippedId
		{
			get { return _ShippedId; }
			set
			{
				if (_ShippedId == value)
					return;

				_ShippedId = value;
				NotifyPropertyChanged("ShippedTo");
				NotifyPropertyChanged("ShippedId");
			}
		}
		public decimal BasicAmount
		{
			get { return _BasicAmount; }
			set
			{
				if (_BasicAmount == value)
					return;

				_BasicAmount = value;
				// Only InvoiceValue depends on BasicAmount. The line-based GrandTotal does not.
				NotifyPropertyChanged("InvoiceValue");
				NotifyPropertyChanged("BasicAmount");
			}
		}
		public decimal Discount
		{
			get { return _Discount; }
			set
			{
				if (_Discount == value)
					return;

				_Discount = value;
				NotifyPropertyChanged("InvoiceDiscount");
				NotifyPropertyChanged("InvoiceValue");
				NotifyPropertyChanged("Discount");
			}
		}
		public decimal CGST
		{
			get { return _CGST; }
			set
			{
				if (_CGST == value)
					return;

				_CGST = value;
				// Header tax changes update only the Invoice* figures. TotalCGST and the other
				// Total* values come from the lines and are not notified here.
				NotifyPropertyChanged("InvoiceTaxes");
				NotifyPropertyChanged("InvoiceValue");
				NotifyPropertyChanged("CGST");
			}
		}
		public decimal SGST
		{
			get { return _SGST; }
			set
			{
				if (_SGST == value)
					return;

				_SGST = value;
				NotifyPropertyChanged("InvoiceTaxes");
				NotifyPropertyChanged("InvoiceValue");
				NotifyPropertyChanged("SGST");
			}
		}
		public decimal IGST
		{
			get { return _IGST; }
			set
			{
				if (_IGST == value)
					return;

				_IGST = value;
				NotifyPropertyChanged("InvoiceTaxes");
				NotifyPropertyChanged("InvoiceValue");
				NotifyPropertyChanged("IGST");
			}
		}
		public decimal Cess
		{
			get { return _Cess; }
			set
			{
				if (_Cess == value)
					return;

				_Cess = value;
				NotifyPropertyChanged("InvoiceTaxes");
				NotifyPropertyChanged("InvoiceValue");
				NotifyPropertyChanged("Cess");
			}
		}
		public decimal HandlingCharge
		{
			get { return _HandlingCharge; }
			set
			{
				if (_HandlingCharge == value)
					return;

				_HandlingCharge = value;
				// Charges appear in both InvoiceValue and GrandTotalIncludingCharges, so both are
				// notified.
				NotifyPropertyChanged("InvoiceCharges");
				NotifyPropertyChanged("InvoiceValue");
				NotifyPropertyChanged("GrandTotalIncludingCharges");
				NotifyPropertyChanged("HandlingCharge");
			}
		}
		public decimal InsuranceCharge
		{
			get { return _InsuranceCharge; }
			set
			{
				if (_InsuranceCharge == value)
					return;

				_InsuranceCharge = value;
				NotifyPropertyChanged("InvoiceCharges");
				NotifyPropertyChanged("InvoiceValue");
				NotifyPropertyChanged("GrandTotalIncludingCharges");
				NotifyPropertyChanged("InsuranceCharge");
			}
		}
		public decimal OtherCharge
		{
			get { return _OtherCharge; }
			set
			{
				if (_OtherCharge == value)
					return;

				_OtherCharge = value;
				NotifyPropertyChanged("InvoiceCharges");
				NotifyPropertyChanged("InvoiceValue");
				NotifyPropertyChanged("GrandTotalIncludingCharges");
				NotifyPropertyChanged("OtherCharge");
			}
		}
		public decimal Rounding
		{
			get { return _Rounding; }
			set
			{
				if (_Rounding == value)
					return;

				_Rounding = value;
				NotifyPropertyChanged("InvoiceCharges");
				NotifyPropertyChanged("InvoiceValue");
				NotifyPropertyChanged("GrandTotalIncludingCharges");
				NotifyPropertyChanged("Rounding");
			}
		}
		public decimal ReverseCGST
		{
			get { return _ReverseCGST; }
			set
			{
				if (_ReverseCGST == value)
					return;

				_ReverseCGST = value;
				// Reverse amounts are subtracted in both total sets, so one change notifies the
				// header figures as well as the line-based tax and grand totals.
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
			get { return _ReverseSGST; }
			set
			{
				if (_ReverseSGST == value)
					return;

				_ReverseSGST = value;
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
			get { return _ReverseIGST; }
			set
			{
				if (_ReverseIGST == value)
					return;

				_ReverseIGST = value;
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
			get { return _ReverseCess; }
			set
			{
				if (_ReverseCess == value)
					return;

				_ReverseCess = value;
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
			get { return _ERNo; }
			set
			{
				if (string.Equals(_ERNo, value, StringComparison.Ordinal))
					return;

				_ERNo = value;
				NotifyPropertyChanged("ERNo");
			}
		}
		public int UserId
		{
			get { return _UserId; }
			set
			{
				if (_UserId == value)
					return;

				_UserId = value;
				NotifyPropertyChanged("UserId");
			}
		}
		public int Status
		{
			get { return _Status; }
			set
			{
				if (_Status == value)
					return;

				_Status = value;
				NotifyPropertyChanged("Status");
			}
		}
		#endregion
		#region UI Properties
		public decimal InvoiceDiscount
		{
			get { return Discount; }
		}
		public decimal InvoiceTaxes
		{
			// Header tax minus the reverse-charge amounts. Example: CGST 45, SGST 45, IGST 0, Cess
			// 0 and no reverse amounts give 90.
			get { return CGST + SGST + IGST + Cess - (ReverseCGST + ReverseSGST + ReverseIGST + ReverseCess); }
		}
		public decimal InvoiceCharges
		{
			// Rounding is added as it stands, so a negative value lowers the charges. Example:
			// handling 10 and rounding -0.5 give 9.5.
			get { return HandlingCharge + InsuranceCharge + OtherCharge + Rounding; }
		}
		public decimal InvoiceValue
		{
			// Example: BasicAmount 1000, Discount 100, taxes 90 and charges 9.5 give 1000 - 100 +
			// 90 + 9.5 = 999.5.
			get { return BasicAmount - Discount + InvoiceTaxes + InvoiceCharges; }
		}

		public decimal TotalItems
		{
			// The line count, returned as a decimal like the other totals.
			get { return Item.Count; }
		}
		public decimal TotalQuantity
		{
			get { return Item.Sum(a => a.Quantity); }
		}
		public decimal TotalDiscount
		{
			get { return Item.Sum(a => a.Discount); }
		}
		public decimal TotalSubTotal
		{
			// Each line adds Quantity times Rate minus its own discount. Example: 2 × 50 - 10 =
			// 90. An empty Item gives 0.
			get { return Item.Sum(a => a.Quantity * a.Rate - a.Discount); }
		}
		public decimal TotalCGST
		{
			// With no lines the sum is 0, so the result is -ReverseCGST.
			get { return Item.Sum(a => a.CGSTAmount) - ReverseCGST; }
		}
		public decimal TotalSGST
		{
			get { return Item.Sum(a => a.SGSTAmount) - ReverseSGST; }
		}
		public decimal TotalIGST
		{
			get { return Item.Sum(a => a.IGSTAmount) - ReverseIGST; }
		}
		public decimal TotalCess
		{
			get { return Item.Sum(a => a.CessAmount) - ReverseCess; }
		}
		public decimal TotalTax
		{
			get { return TotalCGST + TotalSGST + TotalIGST + TotalCess; }
		}
		public decimal GrandTotal
		{
			// Built only from the lines and the reverse amounts. BasicAmount and the header
			// Discount and taxes take no part here.
			get { return TotalSubTotal + TotalTax; }
		}
		public decimal GrandTotalIncludingCharges
		{
			get { return GrandTotal + InvoiceCharges; }
		}
		#endregion
		#region Functions
		/// <summary>
		/// The parameter hides the Series property, so the lookup uses the argument and never the
		/// sale's own series.
		/// </summary>
		public int NewInvoiceNumber(string Series)
		{
			var number = 0;
			// Null becomes an empty series, and single quotes are doubled so the value stays
			// inside the SQL string literal. TOP 1 with descending order selects the highest
			// existing number for the series.
			var item = Database.Query(string.Format("SELECT TOP 1 InvoiceNo FROM Sales WHERE Series='{0}' ORDER BY InvoiceNo DESC", (Series ?? string.Empty).Replace("'", "''"))).FirstOrDefault();
			if (item != null)
			{
				// If no row is found or the value does not parse, number stays 0, so the first
				// invoice of a series gets number 1.
				int.TryParse(item[0].ToString(), out number);
			}

			return number + 1;
		}

		public static Sales GetData(IDataRecord record)
		{
			// Each column is cast directly, so a DBNull or a differently typed column throws
			// InvalidCastException. Values pass through the setters, but no handler can be
			// attached yet, so no events are observed. Item is still the empty collection from the
			// constructor, so setting InterstateSale here changes no lines; lines loaded later
			// keep their stored split.
			return new Sales()
				{
					 Id = (int)record["Id"],
					 Series = (string)record["Series"],
					 InvoiceNo = (int)record["InvoiceNo"],
					 InvoiceDate = (DateTime)record["InvoiceDate"],
					 PayByDate = (DateTime)record["PayByDate"],
					 PaymentMode = (int)record["PaymentMode"],
					 InterstateSale = (int)record["InterstateSale"],
					 ReverseCharge = (int)record["ReverseCharge"],
					 PONo = (string)record["PONo"],
					 SuppliedOn = (DateTime)record["SuppliedOn"],
					 TransportMode = (string)record["TransportMode"],
					 VehicleNo = (string)record["VehicleNo"],
					 AdvanceReceiptNo = (string)record["AdvanceReceiptNo"],
					 BillId = (int)record["BillId"],
					 ShippedId = (int)record["ShippedId"],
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
					 UserId = (int)record["UserId"],
					 Status = (int)record["Status"]
				};
		}
		#endregion

		public event PropertyChangedEventHandler PropertyChanged;
		public virtual void NotifyPropertyChanged(string propertyName)
		{
			// The delegate is copied first so that a handler removed on another thread between the
			// null check and the call cannot leave a null to invoke.
			var handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}

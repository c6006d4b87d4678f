/*
 * Holds one sales-return record as a bindable model, where each setter raises PropertyChanged for
 * itself and for the computed figures that read it, so a bound view refreshes those too. Header
 * amounts (BasicAmount, Discount, the tax fields and the charge fields) feed InvoiceValue, while
 * the line collection Item feeds the Total* and GrandTotal figures. The Reverse* amounts are
 * subtracted in both paths. Changing InterstateSale moves each line's tax between the CGST/SGST
 * pair and IGST. A static account list, filled by the first constructor and shared by every
 * instance, turns BillId into BilledTo; GetData builds an instance from a data record and
 * NewInvoiceNumber returns the next number for a series.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;
using Simplify.Core.DataHelpers;
namespace Simplify.Core.Models
{
	public class SalesReturn : IBaseClass, INotifyPropertyChanged
	{
		/// <summary>
		/// Starting with an empty handler keeps the event non-null even when no one has subscribed.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged = (s, e) => { };
		private int _Id;
		public int Id
		{
			get
			{
				return _Id;
			}

			set
			{
				// Each setter returns early when the value is unchanged, so assigning the same
				// value raises no event.
				if(_Id == value) return;
				_Id = value;
				NotifyPropertyChanged(nameof(Id));
			}
		}
		private string _Series;
		public string Series
		{
			get
			{
				return _Series;
			}

			set
			{
				// An ordinal compare treats null and null as equal and is case-sensitive, so
				// changing only the letter case still raises the event.
				if(string.Equals(_Series, value, StringComparison.Ordinal)) return;
				_Series = value;
				NotifyPropertyChanged(nameof(Series));
			}
		}
		private int _InvoiceNo;
		public int InvoiceNo
		{
			get
			{
				return _InvoiceNo;
			}

			set
			{
				if(_InvoiceNo == value) return;
				_InvoiceNo = value;
				NotifyPropertyChanged(nameof(InvoiceNo));
			}
		}
		private DateTime _InvoiceDate;
		public DateTime InvoiceDate
		{
			get
			{
				return _InvoiceDate;
			}

			set
			{
				if(Equals(_InvoiceDate, value)) return;
				_InvoiceDate = value;
				NotifyPropertyChanged(nameof(InvoiceDate));
			}
		}
		private int _PaymentMode;
		public int PaymentMode
		{
			get
			{
				return _PaymentMode;
			}

			set
			{
				if(_PaymentMode == value) return;
				_PaymentMode = value;
				NotifyPropertyChanged(nameof(PaymentMode));
			}
		}
		private int _InterstateSale;
		public int InterstateSale
		{
			get
			{
				return _InterstateSale	;
			}

			set
			{
				// Any non-zero value counts as interstate, and the branch below tests only for
				// zero against non-zero.
				if(value == _InterstateSale)
					return;
				_InterstateSale = value;
				NotifyPropertyChanged(nameof(InterstateSale));
				// Worked example: a line with IGST 18 switched to 0 gets CGST 9, SGST 9 and IGST
				// 0; switching back to non-zero gives IGST 9 + 9 = 18 and zeroes CGST and SGST.
				// Going from one non-zero value to another also runs this loop, so IGST becomes
				// the line's current CGST + SGST. In GetData, Item is still empty when this runs,
				// so no line is touched.
				foreach (var data in Item)
				{
					// The old values are captured first because CGST and SGST are overwritten
					// before IGST is computed from them.
					decimal oldCGST = data.CGST, oldSGST = data.SGST, oldIGST = data.IGST;
					data.CGST = _InterstateSale == 0 ? oldIGST / 2 : 0;
					data.SGST = _InterstateSale == 0 ? oldIGST / 2 : 0;
					data.IGST = _InterstateSale == 0 ? 0 : oldCGST + oldSGST;
					// The three total notifications are raised once per line, and not at all when
					// Item is empty.
					if (PropertyChanged != null)
					{
						PropertyChanged(this, new PropertyChangedEventArgs("TotalCGST"));
						PropertyChanged(this, new PropertyChangedEventArgs("TotalSGST"));
						PropertyChanged(this, new PropertyChangedEventArgs("TotalIGST"));
					}
				}
			}
		}
		private int _ReverseCharge;
		public int ReverseCharge
		{
			get
			{
				return _ReverseCharge;
			}

			set
			{
				if(_ReverseCharge == value) return;
				_ReverseCharge = value;
				NotifyPropertyChanged(nameof(ReverseCharge));
			}
		}
		private string _OriginalInvNo;
		public string OriginalInvNo
		{
			get
			{
				return _OriginalInvNo;
			}

			set
			{
				if(string.Equals(_OriginalInvNo, value, StringComparison.Ordinal)) return;
				_OriginalInvNo = value;
				NotifyPropertyChanged(nameof(OriginalInvNo));
			}
		}
		private DateTime _OriginalInvDate;
		public DateTime OriginalInvDate
		{
			get
			{
				return _OriginalInvDate;
			}

			set
			{
				if(Equals(_OriginalInvDate, value)) return;
				_OriginalInvDate = value;
				NotifyPropertyChanged(nameof(OriginalInvDate));
			}
		}
		private string _TransportMode;
		public string TransportMode
		{
			get
			{
				return _TransportMode;
			}

			set
			{
				if(string.Equals(_TransportMode, value, StringComparison.Ordinal)) return;
				_TransportMode = value;
				NotifyPropertyChanged(nameof(TransportMode));
			}
		}
		private string _VehicleNo;
		public string VehicleNo
		{
			get
			{
				return _VehicleNo;
			}

			set
			{
				if(string.Equals(_VehicleNo, value, StringComparison.Ordinal)) return;
				_VehicleNo = value;
				NotifyPropertyChanged(nameof(VehicleNo));
			}
		}
		private string _AdvanceReceiptNo;
		public string AdvanceReceiptNo
		{
			get
			{
				return _AdvanceReceiptNo;
			}

			set
			{
				if(string.Equals(_AdvanceReceiptNo, value, StringComparison.Ordinal)) return;
				_AdvanceReceiptNo = value;
				NotifyPropertyChanged(nameof(AdvanceReceiptNo));
			}
		}
		private int _BillId;
		public int BillId
		{
			get
			{
				return _BillId;
			}

			set
			{
				if(_BillId == value) return;
				_BillId = value;
				// BilledTo is a lookup on BillId, so it is announced before BillId itself.
				NotifyPropertyChanged(nameof(BilledTo));
				NotifyPropertyChanged(nameof(BillId));
			}
		}


		private decimal _BasicAmount;
		public decimal BasicAmount
		{
			get
			{
				return _BasicAmount;
			}

			set
			{
				if(Equals(_BasicAmount, value)) return;
				_BasicAmount = value;
				// BasicAmount feeds only the header-based InvoiceValue; GrandTotal comes from the
				// lines and does not read it.
				NotifyPropertyChanged(nameof(InvoiceValue));
				NotifyPropertyChanged(nameof(BasicAmount));
			}
		}
		private decimal _Discount;
		public decimal Discount
		{
			get
			{
				return _Discount;
			}

			set
			{
				if(Equals(_Discount, value)) return;
				_Discount = value;
				NotifyPropertyChanged(nameof(InvoiceDiscount));
				NotifyPropertyChanged(nameof(InvoiceValue));
				NotifyPropertyChanged(nameof(Discount));
			}
		}
		private decimal _CGST;
		public decimal CGST
		{
			get
			{
				return _CGST;
			}

			set
			{
				if(Equals(_CGST, value)) return;
				_CGST = value;
				NotifyPropertyChanged(nameof(InvoiceTaxes));
				NotifyPropertyChanged(nameof(InvoiceValue));
				NotifyPropertyChanged(nameof(CGST));
			}
		}
		private decimal _SGST;
		public decimal SGST
		{
			get
			{
				return _SGST;
			}

			set
			{
				if(Equals(_SGST, value)) return;
				_SGST = value;
				NotifyPropertyChanged(nameof(InvoiceTaxes));
				NotifyPropertyChanged(nameof(InvoiceValue));
				NotifyPropertyChanged(nameof(SGST));
			}
		}
		private decimal _IGST;
		public decimal IGST
		{
			get
			{
				return _IGST;
			}

			set
			{
				if(Equals(_IGST, value)) return;
				_IGST = value;
				NotifyPropertyChanged(nameof(InvoiceTaxes));
				NotifyPropertyChanged(nameof(InvoiceValue));
				NotifyPropertyChanged(nameof(IGST));
			}
		}
		private decimal _Cess;
		public decimal Cess
		{
			get
			{
				return _Cess;
			}

			set
			{
				if(Equals(_Cess, value)) return;
				_Cess = value;
				NotifyPropertyChanged(nameof(InvoiceTaxes));
				NotifyPropertyChanged(nameof(InvoiceValue));
				NotifyPropertyChanged(nameof(Cess));
			}
		}
		private decimal _HandlingCharge;
		public decimal HandlingCharge
		{
			get
			{
				return _HandlingCharge;
			}

			set
			{
				if(Equals(_HandlingCharge, value)) return;
				_HandlingCharge = value;
				NotifyPropertyChanged(nameof(InvoiceCharges));
				NotifyPropertyChanged(nameof(InvoiceValue));
				// Every charge field is also part of GrandTotalIncludingCharges through
				// InvoiceCharges, so that total is raised as well.
				NotifyPropertyChanged(nameof(GrandTotalIncludingCharges));
				NotifyPropertyChanged(nameof(HandlingCharge));
			}
		}
		private decimal _InsuranceCharge;
		public decimal InsuranceCharge
		{
			get
			{
				return _InsuranceCharge;
			}

			set
			{
				if(Equals(_InsuranceCharge, value)) return;
				_InsuranceCharge = value;
				NotifyPropertyChanged(nameof(InvoiceCharges));
				NotifyPropertyChanged(nameof(InvoiceValue));
				NotifyPropertyChanged(nameof(GrandTotalIncludingCharges));
				NotifyPropertyChanged(nameof(InsuranceCharge));
			}
		}
		private decimal _OtherCharge;
		public decimal OtherCharge
		{
			get
			{
				return _OtherCharge;
			}

			set
			{
				if(Equals(_OtherCharge, value)) return;
				_OtherCharge = value;
				NotifyPropertyChanged(nameof(InvoiceCharges));
				NotifyPropertyChanged(nameof(InvoiceValue));
				NotifyPropertyChanged(nameof(GrandTotalIncludingCharges));
				NotifyPropertyChanged(nameof(OtherCharge));
			}
		}
		private decimal _Rounding;
		public decimal Rounding
		{
			get
			{
				return _Rounding;
			}

			set
			{
				if(Equals(_Rounding, value)) return;
				_Rounding = value;
				NotifyPropertyChanged(nameof(InvoiceCharges));
				NotifyPropertyChanged(nameof(InvoiceValue));
				NotifyPropertyChanged(nameof(GrandTotalIncludingCharges));
				NotifyPropertyChanged(nameof(Rounding));
			}
		}
		private decimal _ReverseCGST;
		public decimal ReverseCGST
		{
			get
			{
				return _ReverseCGST;
			}

			set
			{
				if(Equals(_ReverseCGST, value)) return;
				_ReverseCGST = value;
				NotifyPropertyChanged(nameof(InvoiceTaxes));
				NotifyPropertyChanged(nameof(InvoiceValue));
				// Reverse amounts are subtracted both in the header path (InvoiceTaxes) and in the
				// line path (the Total* figures), so notifications for both chains are raised
				// here.
				NotifyPropertyChanged(nameof(TotalCGST));
				NotifyPropertyChanged(nameof(TotalTax));
				NotifyPropertyChanged(nameof(GrandTotal));
				NotifyPropertyChanged(nameof(GrandTotalIncludingCharges));
				NotifyPropertyChanged(nameof(ReverseCGST));
			}
		}
		private decimal _ReverseSGST;
		public decimal ReverseSGST
		{
			get
			{
				return _ReverseSGST;
			}

			set
			{
				if(Equals(_ReverseSGST, value)) return;
				_ReverseSGST = value;
				NotifyPropertyChanged(nameof(InvoiceTaxes));
				NotifyPropertyChanged(nameof(InvoiceValue));
				NotifyPropertyChanged(nameof(TotalSGST));
				NotifyPropertyChanged(nameof(TotalTax));
				NotifyPropertyChanged(nameof(GrandTotal));
				NotifyPropertyChanged(nameof(GrandTotalIncludingCharges));
				NotifyPropertyChanged(nameof(ReverseSGST));
			}
		}
		private decimal _ReverseIGST;
		public decimal ReverseIGST
		{
			get
			{
				return _ReverseIGST;
			}

			set
			{
				if(Equals(_ReverseIGST, value)) return;
				_ReverseIGST = value;
				NotifyPropertyChanged(nameof(InvoiceTaxes));
				NotifyPropertyChanged(nameof(InvoiceValue));
				NotifyPropertyChanged(nameof(TotalIGST));
				NotifyPropertyChanged(nameof(TotalTax));
				NotifyPropertyChanged(nameof(GrandTotal));
				NotifyPropertyChanged(nameof(GrandTotalIncludingCharges));
				NotifyPropertyChanged(nameof(ReverseIGST));
			}
		}
		private decimal _ReverseCess;
		public decimal ReverseCess
		{
			get
			{
				return _ReverseCess;
			}

			set
			{
				if(Equals(_ReverseCess, value)) return;
				_ReverseCess = value;
				NotifyPropertyChanged(nameof(InvoiceTaxes));
				NotifyPropertyChanged(nameof(InvoiceValue));
				NotifyPropertyChanged(nameof(TotalCess));
				NotifyPropertyChanged(nameof(TotalTax));
				NotifyPropertyChanged(nameof(GrandTotal));
				NotifyPropertyChanged(nameof(GrandTotalIncludingCharges));
				NotifyPropertyChanged(nameof(ReverseCess));
			}
		}
		private string _ERNo;
		public string ERNo
		{
			get
			{
				return _ERNo;
			}

			set
			{
				if(string.Equals(_ERNo, value, StringComparison.Ordinal)) return;
				_ERNo = value;
				NotifyPropertyChanged(nameof(ERNo));
			}
		}
		private DateTime _PayByDate;
		public DateTime PayByDate
		{
			get
			{
				return _PayByDate;
			}

			set
			{
				if(Equals(_PayByDate, value)) return;
				_PayByDate = value;
				NotifyPropertyChanged(nameof(PayByDate));
			}
		}


		private int _UserId;
		public int UserId
		{
			get
			{
				return _UserId;
			}

			set
			{
				if(_UserId == value) return;
				_UserId = value;
				NotifyPropertyChanged(nameof(UserId));
			}
		}
		private int _Status;
		public int Status
		{
			get
			{
				return _Status;
			}

			set
			{
				if(_Status == value) return;
				_Status = value;
				NotifyPropertyChanged(nameof(Status));
			}
		}
		
		/// <summary>
		/// Totals are raised only through the subscription made in the constructor, so assigning a
		/// new collection to this field leaves the new collection without that subscription.
		/// </summary>
		public ObservableCollection<SaleReturnDetails> Item;
		public SalesReturn()
		{
			Item = new ObservableCollection<SaleReturnDetails>();
			// This fires only when lines are added, removed, replaced or the collection is reset;
			// an edit to a property of an existing line does not raise it.
			Item.CollectionChanged += (s, e) =>
			{
				// Selecting public read-only properties picks out the computed getters (BilledTo,
				// InvoiceValue, the Total* figures and the grand totals), so each of them is
				// announced after a change to the collection.
				foreach (var property in GetType().GetProperties().Where(a => a.PropertyType.IsPublic && a.CanWrite == false))
				{
					if (PropertyChanged != null)
						PropertyChanged(this, new PropertyChangedEventArgs(property.Name));
				}
			};
			// The account list is static, so only the first instance loads it and every later
			// instance reuses it.
			if (accounts == null)
				accounts = new ObservableCollection<Accounts>(Database.GetList<Accounts>());
		}
		
		private static ObservableCollection<Accounts> accounts;
		public Accounts BilledTo
		{
			get
			{
				// A BillId missing from the cache triggers one full reload of the list; if the id
				// is still absent after the reload, the property returns null. An account added
				// elsewhere after the first load is therefore picked up on its first lookup.
				var account = accounts.Where(a => a.Id == BillId).FirstOrDefault();
				if(account == null)
				{
					accounts = new ObservableCollection < Accounts>(Database.GetList<Accounts>());
					return accounts.Where(a => a.Id == BillId).FirstOrDefault();
				}
				return account;
			}
		}
		
		public decimal InvoiceDiscount
		{
			get
			{
				return Discount;
			}
		}
		public decimal InvoiceTaxes
		{
			get
			{
				// The reverse amounts are subtracted from the taxes. For example, CGST 9, SGST 9,
				// no IGST or Cess and ReverseCGST 2 give 16.
				return CGST + SGST + IGST + Cess - (ReverseCGST + ReverseSGST + ReverseIGST + ReverseCess);
			}
		}
		public decimal InvoiceCharges
		{
			get
			{
				return HandlingCharge + InsuranceCharge + OtherCharge + Rounding;
			}
		}
		public decimal InvoiceValue
		{
			get
			{
				// Worked example: BasicAmount 100, Discount 10, InvoiceTaxes 16 and InvoiceCharges
				// 1 give 107.
				return BasicAmount - Discount + InvoiceTaxes + InvoiceCharges;
			}
		}
		public decimal TotalItems
		{
			get
			{
				return (decimal)Item.Count;
			}
		}
		public decimal TotalQuantity
		{
			get
			{
				return Item.Sum(a => a.Quantity);
			}
		}
		public decimal TotalDiscount
		{
			get
			{
				return Item.Sum(a => a.Discount);
			}
		}
		public decimal TotalSubTotal
		{
			get
			{
				// Each line contributes quantity times rate minus its own discount; 2 × 50 − 5 =
				// 95.
				return Item.Sum(a => ((a.Quantity * a.Rate) - a.Discount));
			}
		}
		public decimal TotalCGST
		{
			get
			{
				// The header ReverseCGST is subtracted once from the sum over all lines, not once
				// per line.
				return Item.Sum(a => a.CGSTAmount) - ReverseCGST;
			}
		}
		public decimal TotalSGST
		{
			get
			{
				return Item.Sum(a => a.SGSTAmount) - ReverseSGST;
			}
		}
		public decimal TotalIGST
		{
			get
			{
				return Item.Sum(a => a.IGSTAmount) - ReverseIGST;
			}
		}
		public decimal TotalCess
		{
			get
			{
				return Item.Sum(a => a.CessAmount) - ReverseCess;
			}
		}
		public decimal TotalTax
		{
			get
			{
				return TotalCGST + TotalSGST + TotalIGST + TotalCess;
			}
		}
		public decimal GrandTotal
		{
			get
			{
				// The line-based total uses TotalSubTotal and never reads BasicAmount or Discount,
				// so it can differ from InvoiceValue.
				return TotalSubTotal + TotalTax;
			}
		}
		public decimal GrandTotalIncludingCharges
		{
			get
			{
				return GrandTotal + InvoiceCharges;
			}
		}

		
		/// <summary>
		/// The Series parameter hides the Series property, so this method uses only the argument
		/// and never reads the instance's own series.
		/// </summary>
		public int NewInvoiceNumber(string Series)
		{
			int invoiceNumber = 0;
			// Single quotes are doubled because the value is inserted into the SQL text between
			// quote marks.
			var safeSeries = Series?.Replace("'", "''");
			// The query returns at most the single highest InvoiceNo stored under this series.
			var invoiceRecord = Database.Query($"SELECT TOP 1 InvoiceNo FROM SalesReturn WHERE Series='{safeSeries}' ORDER BY InvoiceNo DESC").FirstOrDefault();
			if (invoiceRecord != null)
			{
				// If the value cannot be parsed, TryParse leaves invoiceNumber at 0, so the method
				// then returns 1.
				int.TryParse(invoiceRecord[0].ToString(), out invoiceNumber);
			}
			// Without a matching row the result is 1; when the highest stored number is 41, the
			// result is 42.
			return invoiceNumber + 1;
		}
		
		public static SalesReturn GetData(System.Data.IDataRecord record)
		{
			// Each column is cast directly, so a DBNull or a different type in any of these
			// columns throws InvalidCastException. Because the object initializer runs its setters
			// in this order, the change events fire during construction, and InterstateSale is set
			// while Item is still empty.
			return new SalesReturn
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
				Status = (int)record["Status"]
			};
		}

		public virtual void NotifyPropertyChanged(string propertyName)
		{
			// Copying the handler into a local means the invocation uses a single snapshot of the
			// subscriber list, even if a subscriber is removed at the same moment.
			PropertyChangedEventHandler handler = PropertyChanged;
			if(handler != null)
				handler(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}

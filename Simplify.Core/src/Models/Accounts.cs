/*
 * Holds one account record as a bindable object and loads such records from the database. Each
 * property setter compares the new value with its backing field, stores it only if it differs, and
 * then calls NotifyPropertyChanged with the property's name. GetData builds one instance from a
 * data record by column name. GetList passes a fresh empty instance to Database.Select and runs
 * every record it yields through GetData. Binding code can subscribe to PropertyChanged to follow
 * edits made after loading.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using Simplify.Core.DataHelpers;

namespace Simplify.Core.Models
{
	public class Accounts : IBaseClass, INotifyPropertyChanged
	{
		/// <summary>
		/// Backing fields start at their defaults, 0 for ints and decimals and null for strings,
		/// until a setter or GetData assigns them.
		/// </summary>
		private int _id;
		private int _ledgerId;
		private string _name;
		private string _alias;
		private string _address;
		private string _city;
		private string _pincode;
		private int _stateId;
		private string _phone;
		private string _fax;
		private string _mobile;
		private string _email;
		private string _website;
		private string _gSTin;
		private string _uniqueId;
		private string _aadhaarNo;
		private string _pAN;
		private string _drugLicense;
		private string _others;
		private int _creditDays;
		private decimal _creditAmount;
		private int _status;

		/// <summary>
		/// The equality check comes before the store so that assigning the current value raises no
		/// event. The string passed to NotifyPropertyChanged must match the property name exactly,
		/// or listeners bound to that name will not refresh.
		/// </summary>
		public int Id {
			get { return _id; }
			set {
				if (_id == value) {
					return;
				}
				_id = value;
				NotifyPropertyChanged("Id");
			}
		}

		public int LedgerId {
			get { return _ledgerId; }
			set {
				if (_ledgerId == value) {
					return;
				}
				_ledgerId = value;
				NotifyPropertyChanged("LedgerId");
			}
		}

		/// <summary>
		/// Ordinal comparison is case-sensitive: changing "delhi" to "Delhi" raises an event, null
		/// to null does not, and null to an empty string does.
		/// </summary>
		public string Name {
			get { return _name; }
			set {
				if (String.Equals(_name, value, StringComparison.Ordinal)) {
					return;
				}
				_name = value;
				NotifyPropertyChanged("Name");
			}
		}

		public string Alias {
			get { return _alias; }
			set {
				if (String.Equals(_alias, value, StringComparison.Ordinal)) {
					return;
				}
				_alias = value;
				NotifyPropertyChanged("Alias");
			}
		}

		public string Address {
			get { return _address; }
			set {
				if (String.Equals(_address, value, StringComparison.Ordinal)) {
					return;
				}
				_address = value;
				NotifyPropertyChanged("Address");
			}
		}

		public string City {
			get { return _city; }
			set {
				if (String.Equals(_city, value, StringComparison.Ordinal)) {
					return;
				}
				_city = value;
				NotifyPropertyChanged("City");
			}
		}

		public string Pincode {
			get { return _pincode; }
			set {
				if (String.Equals(_pincode, value, StringComparison.Ordinal)) {
					return;
				}
				_pincode = value;
				NotifyPropertyChanged("Pincode");
			}
		}

		public int StateId {
			get { return _stateId; }
			set {
				if (_stateId == value) {
					return;
				}
				_stateId = value;
				NotifyPropertyChanged("StateId");
			}
		}

		public string Phone {
			get { return _phone; }
			set {
				if (String.Equals(_phone, value, StringComparison.Ordinal)) {
					return;
				}
				_phone = value;
				NotifyPropertyChanged("Phone");
			}
		}

		public string Fax {
			get { return _fax; }
			set {
				if (String.Equals(_fax, value, StringComparison.Ordinal)) {
					return;
				}
				_fax = value;
				NotifyPropertyChanged("Fax");
			}
		}

		public string Mobile {
			get { return _mobile; }
			set {
				if (String.Equals(_mobile, value, StringComparison.Ordinal)) {
					return;
				}
				_mobile = value;
				NotifyPropertyChanged("Mobile");
			}
		}

		public string Email {
			get { return _email; }
			set {
				if (String.Equals(_email, value, StringComparison.Ordinal)) {
					return;
				}
				_email = value;
				NotifyPropertyChanged("Email");
			}
		}

		public string Website {
			get { return _website; }
			set {
				if (String.Equals(_website, value, StringComparison.Ordinal)) {
					return;
				}
				_website = value;
				NotifyPropertyChanged("Website");
			}
		}

		public string GSTin {
			get { return _gSTin; }
			set {
				if (String.Equals(_gSTin, value, StringComparison.Ordinal)) {
					return;
				}
				_gSTin = value;
				NotifyPropertyChanged("GSTin");
			}
		}

		public string UniqueId {
			get { return _uniqueId; }
			set {
				if (String.Equals(_uniqueId, value, StringComparison.Ordinal)) {
					return;
				}
				_uniqueId = value;
				NotifyPropertyChanged("UniqueId");
			}
		}

		public string AadhaarNo {
			get { return _aadhaarNo; }
			set {
				if (String.Equals(_aadhaarNo, value, StringComparison.Ordinal)) {
					return;
				}
				_aadhaarNo = value;
				NotifyPropertyChanged("AadhaarNo");
			}
		}

		public string PAN {
			get { return _pAN; }
			set {
				if (String.Equals(_pAN, value, StringComparison.Ordinal)) {
					return;
				}
				_pAN = value;
				NotifyPropertyChanged("PAN");
			}
		}

		public string DrugLicense {
			get { return _drugLicense; }
			set {
				if (String.Equals(_drugLicense, value, StringComparison.Ordinal)) {
					return;
				}
				_drugLicense = value;
				NotifyPropertyChanged("DrugLicense");
			}
		}

		public string Others {
			get { return _others; }
			set {
				if (String.Equals(_others, value, StringComparison.Ordinal)) {
					return;
				}
				_others = value;
				NotifyPropertyChanged("Others");
			}
		}

		public int CreditDays {
			get { return _creditDays; }
			set {
				if (_creditDays == value) {
					return;
				}
				_creditDays = value;
				NotifyPropertyChanged("CreditDays");
			}
		}

		/// <summary>
		/// Decimal equality compares numeric value, not scale. If 1.0m is stored, setting 1.00m
		/// returns early, so the field keeps 1.0m and no event is raised.
		/// </summary>
		public decimal CreditAmount {
			get { return _creditAmount; }
			set {
				if (EqualityComparer<decimal>.Default.Equals(_creditAmount, value)) {
					return;
				}
				_creditAmount = value;
				NotifyPropertyChanged("CreditAmount");
			}
		}

		public int Status {
			get { return _status; }
			set {
				if (_status == value) {
					return;
				}
				_status = value;
				NotifyPropertyChanged("Status");
			}
		}

		/// <summary>
		/// Raised by NotifyPropertyChanged once for each setter call that actually changes a value.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Reads each column by name and casts it directly to the property type, so a DBNull in any
		/// column makes its cast throw InvalidCastException, as does a column of another type, such
		/// as a long where an int is expected. The object initializer runs the setters, but the new
		/// instance has no subscribers yet, so no change reaches a listener.
		/// </summary>
		public static Accounts GetData(IDataRecord record)
		{
			return new Accounts
			{
				Id = (int)record["Id"],
				LedgerId = (int)record["LedgerId"],
				Name = (string)record["Name"],
				Alias = (string)record["Alias"],
				Address = (string)record["Address"],
				City = (string)record["City"],
				Pincode = (string)record["Pincode"],
				StateId = (int)record["StateId"],
				Phone = (string)record["Phone"],
				Fax = (string)record["Fax"],
				Mobile = (string)record["Mobile"],
				Email = (string)record["Email"],
				Website = (string)record["Website"],
				GSTin = (string)record["GSTin"],
				UniqueId = (string)record["UniqueId"],
				AadhaarNo = (string)record["AadhaarNo"],
				PAN = (string)record["PAN"],
				DrugLicense = (string)record["DrugLicense"],
				Others = (string)record["Others"],
				CreditDays = (int)record["CreditDays"],
				CreditAmount = (decimal)record["CreditAmount"],
				Status = (int)record["Status"]
			};
		}

		/// <summary>
		/// The list keeps the order in which Database.Select yields records and is empty if none
		/// are yielded. An exception from GetData on any record stops the loop, and no list is
		/// returned.
		/// </summary>
		public static List<Accounts> GetList()
		{
			var accounts = new List<Accounts>();
			foreach (var record in Database.Select(new Accounts())) {
				accounts.Add(GetData(record));
			}
			return accounts;
		}

		/// <summary>
		/// Copying the delegate to a local first means a handler removed on another thread between
		/// the null check and the call cannot cause a null invocation. With no subscribers, the
		/// method does nothing. It is virtual so a subclass can change how notifications are
		/// raised.
		/// </summary>
		public virtual void NotifyPropertyChanged(string propertyName)
		{
			var handler = PropertyChanged;
			if (handler != null) {
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}

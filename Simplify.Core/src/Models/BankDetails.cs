/*
 * Holds one bank detail record as a bindable object whose setters raise PropertyChanged only when
 * a value actually changes. AccountId is an integer stored alongside the bank fields. GetData
 * fills an instance from a data record by column name, with each column cast directly to its
 * property type. NotifyPropertyChanged copies the PropertyChanged delegate before invoking it, as
 * in the other models.
 */
using System;
using System.ComponentModel;
using System.Data;
using Simplify.Core.DataHelpers;

namespace Simplify.Core.Models
{
	public class BankDetails : IBaseClass, INotifyPropertyChanged
	{
		private int _id;
		private int _accountId;
		private string _accountNo;
		private string _accountType;
		private string _bankName;
		private string _branch;
		private string _iFSCCode;
		private string _remarks;

		public int Id {
			get { return _id; }
			set {
				if (_id == value){
					return;
				}
				_id = value;
				NotifyPropertyChanged("Id");
			}
		}

		public int AccountId {
			get { return _accountId; }
			set {
				if (_accountId == value){
					return;
				}
				_accountId = value;
				NotifyPropertyChanged("AccountId");
			}
		}

		/// <summary>
		/// Strings are compared ordinally, so a case-only change raises an event and reassigning
		/// null over null does not.
		/// </summary>
		public string AccountNo {
			get { return _accountNo; }
			set {
				if (String.Equals(_accountNo, value, StringComparison.Ordinal)){
					return;
				}
				_accountNo = value;
				NotifyPropertyChanged("AccountNo");
			}
		}

		public string AccountType {
			get { return _accountType; }
			set {
				if (String.Equals(_accountType, value, StringComparison.Ordinal)){
					return;
				}
				_accountType = value;
				NotifyPropertyChanged("AccountType");
			}
		}

		public string BankName {
			get { return _bankName; }
			set {
				if (String.Equals(_bankName, value, StringComparison.Ordinal)){
					return;
				}
				_bankName = value;
				NotifyPropertyChanged("BankName");
			}
		}

		public string Branch {
			get { return _branch; }
			set {
				if (String.Equals(_branch, value, StringComparison.Ordinal)){
					return;
				}
				_branch = value;
				NotifyPropertyChanged("Branch");
			}
		}

		public string IFSCCode {
			get { return _iFSCCode; }
			set {
				if (String.Equals(_iFSCCode, value, StringComparison.Ordinal)){
					return;
				}
				_iFSCCode = value;
				NotifyPropertyChanged("IFSCCode");
			}
		}

		public string Remarks {
			get { return _remarks; }
			set {
				if (String.Equals(_remarks, value, StringComparison.Ordinal)){
					return;
				}
				_remarks = value;
				NotifyPropertyChanged("Remarks");
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Each column must be present and non-null. A DBNull value fails the cast with
		/// InvalidCastException. Setters run during initialization, but no handler is attached yet,
		/// so no notification is delivered.
		/// </summary>
		public static BankDetails GetData(IDataRecord record)
		{
			return new BankDetails
			{
				Id = (int)record["Id"],
				AccountId = (int)record["AccountId"],
				AccountNo = (string)record["AccountNo"],
				AccountType = (string)record["AccountType"],
				BankName = (string)record["BankName"],
				Branch = (string)record["Branch"],
				IFSCCode = (string)record["IFSCCode"],
				Remarks = (string)record["Remarks"]
			};
		}

		/// <summary>
		/// Does nothing while PropertyChanged has no subscribers.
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

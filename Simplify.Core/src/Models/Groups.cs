/*
 * Holds one group record with ParentId, Name, Type and Status as a bindable object, and loads all
 * such records. Setters skip equal values and otherwise store the value and raise PropertyChanged.
 * GetList hands a new empty instance to Database.Select and converts each yielded record with
 * GetData.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using Simplify.Core.DataHelpers;

namespace Simplify.Core.Models
{
	public class Groups : IBaseClass, INotifyPropertyChanged
	{
		private int _id;
		private int _parentId;
		private string _name;
		private int _type;
		private int _status;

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

		public int ParentId {
			get { return _parentId; }
			set {
				if (_parentId == value) {
					return;
				}
				_parentId = value;
				NotifyPropertyChanged("ParentId");
			}
		}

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

		public int Type {
			get { return _type; }
			set {
				if (_type == value) {
					return;
				}
				_type = value;
				NotifyPropertyChanged("Type");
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

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Direct casts mean a DBNull or a differently typed column throws InvalidCastException.
		/// </summary>
		public static Groups GetData(IDataRecord record)
		{
			return new Groups
			{
				Id = (int)record["Id"],
				ParentId = (int)record["ParentId"],
				Name = (string)record["Name"],
				Type = (int)record["Type"],
				Status = (int)record["Status"]
			};
		}

		/// <summary>
		/// Returns an empty list when no records are yielded. Records are added in the order they
		/// arrive.
		/// </summary>
		public static List<Groups> GetList()
		{
			var groups = new List<Groups>();
			foreach (var record in Database.Select(new Groups())) {
				groups.Add(GetData(record));
			}
			return groups;
		}

		/// <summary>
		/// The local copy of the delegate prevents a null call if the last handler unsubscribes
		/// concurrently.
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

/*
 * Turns a data record into a sale return line, setting SalesReturnId before passing the new object
 * and the record to the inherited Fill.
 */
using System.Data;

namespace Simplify.Core.Models
{
    /// <summary>
    /// One return line of a sale, stored under the return's SalesReturnId.
    /// </summary>
    public class SaleReturnDetails : InvoiceLine
    {
        private int _SalesReturnId;

        public int SalesReturnId
        {
            get => _SalesReturnId;
            set
            {
                // Setting the same id again returns early, so listeners get no change event.
                if (_SalesReturnId == value) return;
                _SalesReturnId = value;
                NotifyPropertyChanged("SalesReturnId");
            }
        }

        public static SaleReturnDetails GetData(IDataRecord record)
        {
            return Fill(new SaleReturnDetails { SalesReturnId = (int)record["SalesReturnId"] }, record);
        }
    }
}

/*
 * Turns a data record into a purchase return line: GetData reads PurchasesReturnId, then passes
 * the new object and the record to the inherited Fill.
 */
using System.Data;

namespace Simplify.Core.Models
{
    /// <summary>
    /// One return line of a purchase, stored under the return's PurchasesReturnId.
    /// </summary>
    public class PurchaseReturnDetails : InvoiceLine
    {
        private int _PurchasesReturnId;

        public int PurchasesReturnId
        {
            get => _PurchasesReturnId;
            set
            {
                if (_PurchasesReturnId == value) return;
                _PurchasesReturnId = value;
                NotifyPropertyChanged("PurchasesReturnId");
            }
        }

        public static PurchaseReturnDetails GetData(IDataRecord record)
        {
            // The (int) unboxing cast throws if the column holds DBNull or any type other than
            // int.
            return Fill(new PurchaseReturnDetails { PurchasesReturnId = (int)record["PurchasesReturnId"] }, record);
        }
    }
}

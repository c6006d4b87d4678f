using System.Data;

namespace Simplify.Core.Models
{
    /// <summary>
    /// One line of a purchase invoice, stored under the invoice's PurchaseId.
    /// </summary>
    public class PurchaseDetails : InvoiceLine
    {
        private int _PurchaseId;

        public int PurchaseId
        {
            get => _PurchaseId;
            set
            {
                if (_PurchaseId == value) return;
                _PurchaseId = value;
                NotifyPropertyChanged("PurchaseId");
            }
        }

        public static PurchaseDetails GetData(IDataRecord record)
        {
            return Fill(new PurchaseDetails { PurchaseId = (int)record["PurchaseId"] }, record);
        }
    }
}

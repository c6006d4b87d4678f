using System.Data;

namespace Simplify.Core.Models
{
    /// <summary>
    /// One line of a sale invoice, stored under the invoice's SalesId.
    /// </summary>
    public class SaleDetails : InvoiceLine
    {
        private int _SalesId;

        public int SalesId
        {
            get => _SalesId;
            set
            {
                if (_SalesId == value) return;
                _SalesId = value;
                NotifyPropertyChanged("SalesId");
            }
        }

        public static SaleDetails GetData(IDataRecord record)
        {
            return Fill(new SaleDetails { SalesId = (int)record["SalesId"] }, record);
        }
    }
}

namespace Simplify.Core.Models
{
    /// <summary>
    /// A ledger as the ledger pages edit it.
    /// </summary>
    public class LedgersExt : Ledgers
    {
        public static LedgersExt Convert(Ledgers a)
        {
            return Copy<LedgersExt>(a);
        }

        protected static T Copy<T>(Ledgers a) where T : LedgersExt, new()
        {
            return new T
            {
                Id = a.Id,
                Name = a.Name,
                GroupId = a.GroupId,
                OpeningBalance = a.OpeningBalance,
                Status = a.Status
            };
        }
    }

    /// <summary>
    /// A row of the ledger list, with the name of the ledger's group for the caller to fill.
    /// </summary>
    public class SearchLedger : LedgersExt
    {
        public string GroupName { get; set; }

        public static new SearchLedger Convert(Ledgers a)
        {
            return Copy<SearchLedger>(a);
        }
    }
}

namespace Simplify.Core.Models
{
    /// <summary>
    /// An account as the account pages edit it. ClientType is the group of the account's ledger:
    /// 11 for a customer, 4 for a supplier.
    /// </summary>
    public class AccountsExt : Accounts
    {
        public int ClientType { get; set; }

        /// <summary>
        /// Copies the account's fields; ClientType comes along when the source is a list row that
        /// holds it.
        /// </summary>
        public static AccountsExt Convert(Accounts a)
        {
            return Copy<AccountsExt>(a);
        }

        protected static T Copy<T>(Accounts a) where T : AccountsExt, new()
        {
            return new T
            {
                Id = a.Id,
                LedgerId = a.LedgerId,
                Name = a.Name,
                Alias = a.Alias,
                Address = a.Address,
                City = a.City,
                Pincode = a.Pincode,
                StateId = a.StateId,
                Phone = a.Phone,
                Fax = a.Fax,
                Mobile = a.Mobile,
                Email = a.Email,
                Website = a.Website,
                GSTin = a.GSTin,
                UniqueId = a.UniqueId,
                AadhaarNo = a.AadhaarNo,
                PAN = a.PAN,
                DrugLicense = a.DrugLicense,
                Others = a.Others,
                CreditDays = a.CreditDays,
                CreditAmount = a.CreditAmount,
                Status = a.Status,
                ClientType = (a as AccountsExt)?.ClientType ?? 0
            };
        }
    }

    /// <summary>
    /// A row of the account list, with the names the list shows for the caller to fill.
    /// </summary>
    public class SearchAccount : AccountsExt
    {
        public string StateName { get; set; }
        public string ClientTypeName { get; set; }

        public static new SearchAccount Convert(Accounts a)
        {
            return Copy<SearchAccount>(a);
        }
    }
}

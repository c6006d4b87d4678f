/*
 * Collects a new client account on a form and validates it. It then creates a ledger in the chosen
 * client group, followed by the account linked to that ledger. After a successful save the account
 * cache is reloaded and the form is reset with a fresh AccountsExt, so several accounts can be
 * entered in a row.
 */
namespace Simplify.UI.Pages
{
    using System.Windows;
    using System.Windows.Controls;
    using Simplify.Core.Models;
    using Simplify.UI.Helpers;
    using Simplify.Core.DataHelpers;

    /// <summary>
    /// Interaction logic for AddAccountPage.xaml
    /// </summary>
    public partial class AddAccountPage : Page
    {
        /// <summary>
        /// The object the form is bound to; it is replaced by a new instance after each save.
        /// </summary>
        AccountsExt newItem;

        public AddAccountPage()
        {
            this.InitializeComponent();
            // The combo lists are filled on Loaded, before the binding is set.
            this.Loaded += (s, e) =>
            {
                this.newItem = new AccountsExt();
                this.InitSetting();
                this.ResetBindings();
                this.DataContext = this.newItem;
            };
            this.btnAdd.Click += (s, e) => this.UpdateDetails();
            this.btnCancel.Click += (s, e) => Helper.GoBackOrClose(this, false, false);
        }

        private void UpdateDetails()
        {
            // The form check runs before the account rules. If either fails, nothing is written.
            if (!FormsValidatation.ValidateForm(this)) return;
            if (!FormsValidatation.ValidateAccounts(this.newItem, "Add")) return;
            // Add new acc data to ledger
            var acc = new Accounts
            {
                Id = this.newItem.Id,
                Name = this.newItem.Name,
                LedgerId = this.newItem.LedgerId,
                Alias = this.newItem.Alias,
                Address = this.newItem.Address,
                City = this.newItem.City,
                Pincode = this.newItem.Pincode,
                StateId = this.newItem.StateId,
                Phone = this.newItem.Phone,
                Fax = this.newItem.Fax,
                Mobile = this.newItem.Mobile,
                Email = this.newItem.Email,
                Website = this.newItem.Website,
                GSTin = this.newItem.GSTin,
                AadhaarNo = this.newItem.AadhaarNo,
                CreditAmount = this.newItem.CreditAmount,
                CreditDays = this.newItem.CreditDays,
                DrugLicense = this.newItem.DrugLicense,
                Others = this.newItem.Others,
                PAN = this.newItem.PAN,
                UniqueId = this.newItem.UniqueId,
                Status = 1
            };
            // Value is the ledger group: 11 for Customer and 4 for Supplier. InitSetting
            // preselects Customer.
            int clientGroup = ((ComboItem)this.cboxClientType.SelectedItem).Value;
            // The ledger is created first, with a zero opening balance, because the account needs
            // its Id as LedgerId. Any LedgerId on the form is overwritten.
            int ledgerId = Database.Insert(new Ledgers
            {
                Name = acc.Name,
                GroupId = clientGroup,
                OpeningBalance = 0,
                Status = acc.Status
            }, true);

            acc.LedgerId = ledgerId;
            int newId = Database.Insert(acc, true);
            // A non-positive Id means the account row was not added, so no message is shown and
            // the form keeps its data.
            if (newId > 0)
            {
                acc.Id = newId;
                // The cache is read again, so it holds what the database holds ('' for blank fields).
                App.accounts = Accounts.GetList();
                MsgBox.Information("Client Account added successfully.", "Add");
                ResetBindings();
            }
        }

        private void ResetBindings()
        {
            this.newItem = new AccountsExt();
            this.DataContext = this.newItem;
            this.cboxClientType.Focus();
        }

        private void InitSetting()
        {
            this.cboxClientType.Items.Add(new ComboItem { Text = "Customer", Value = 11 });
            this.cboxClientType.Items.Add(new ComboItem { Text = "Supplier", Value = 4 });
            this.cboxClientType.DisplayMemberPath = "Text";
            this.cboxClientType.SelectedValuePath = "Value";
            this.cboxClientType.SelectedIndex = 0;

            // States come straight from the table, ordered by name. Id is the selected value,
            // which matches StateId on the account.
            var dt = Database.Query("SELECT Id, Name FROM States ORDER BY Name");
            this.cboxState.ItemsSource = dt;
            this.cboxState.DisplayMemberPath = "Name";
            this.cboxState.SelectedValuePath = "Id";
            this.cboxState.Text = "(Choose State)";
        }
    }
}

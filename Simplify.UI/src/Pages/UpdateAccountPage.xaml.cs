/*
 * Edits an existing client account. The constructor fills the client-type, state and status
 * combos. Loaded binds the page to the passed-in item. Update validates, writes a copy of that
 * item to the database, reloads App.accounts and leaves the page. Every handler reads the one item
 * held in newItem, so form input reaches the database only through the bindings on that
 * DataContext. Cancel closes through a confirm helper, and Bank Details opens the bank-accounts
 * page for this account's Id.
 */
namespace Simplify.UI.Pages
{
    #region Using Directives.

    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    using Core.DataHelpers;
    using Core.Models;

    using UI.Helpers;

    #endregion

    public partial class UpdateAccountPage : Page
    {
        /// <summary>
        /// The account being edited. The save copies its fields from this single instance.
        /// </summary>
        private AccountsExt newItem = null;

        public UpdateAccountPage(AccountsExt item)
        {
            this.InitializeComponent();
            this.newItem = item;
            // Must follow the assignment above, because InitSetting reads newItem.ClientType to
            // preselect the client type.
            this.InitSetting();


            this.Loaded += (s, e) =>
            {
                this.ResetBindings();
            };


            this.btnUpdate.Click += (s, e) =>
            {
                this.UpdateDetails();
            };


            this.btnCancel.Click += (s, e) =>
            {
                Helpers.Helper.ConfirmAndClosePage(this);
            };


            this.btnBankDetails.Click += (s, e) =>
            {
                // Passes only the account Id, so the bank-accounts page gets no other account data
                // from here.
                this.NavigationService.Navigate(new BankAccountsPage(this.newItem.Id));
            };
        }


        #region EVENTS.

        /// <summary>
        /// Nothing happens when either check fails or Database.Update returns false, so the page
        /// stays open with the input intact.
        /// </summary>
        private void UpdateDetails()
        {
            // Validate form first.
            if (FormsValidatation.ValidateForm(this) && FormsValidatation.ValidateAccounts(this.newItem, "Update"))
            {
                // Indepedendent Account instance.
                Accounts data = new Accounts()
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
                    Status = this.newItem.Status
                };

                // Try to update.
                if (Database.Update(data))
                {
                    // The cache is read again, so it holds what the database holds.
                    App.accounts = Accounts.GetList();

                    // Shown before leaving the page. The update writes only the Accounts row, so a
                    // linked ledger's name is left as it was.
                    MsgBox.Information("Client Account updated successfully. You may need to modify the related Ledger for any name change, if required.", "Update");

                    // Don't ask for confirmation in order to close.
                    if (this.NavigationService.CanGoBack)
                    {
                        this.NavigationService.GoBack();
                    }
                    else
                    {
                        // Close the parent window, i.e., Window which hosts the page.
                        Window.GetWindow(this).Close();
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Runs on Loaded, after the constructor has filled the combos, so binding happens against
        /// populated lists. Focus then starts on the status combo.
        /// </summary>
        private void ResetBindings()
        {
            this.DataContext = this.newItem;
            this.cboxItemStatus.Focus();
        }


        /// <summary>
        /// Loads source for the Combos.
        /// </summary>
        private void InitSetting()
        {
            this.cboxClientType.Items.Add(new ComboItem
            {
                Text = "Customer",
                Value = 11
            });

            this.cboxClientType.Items.Add(new ComboItem
            {
                Text = "Supplier",
                Value = 4
            });

            this.cboxClientType.DisplayMemberPath = "Text";
            // Selection is by value: a ClientType of 11 selects Customer, 4 selects Supplier, and
            // any other value leaves no selection.
            this.cboxClientType.SelectedValuePath = "Value";
            // Client Type.
            this.cboxClientType.SelectedValue = this.newItem.ClientType;

            // State.
            var list = Database.Query("SELECT Id, Name FROM States ORDER BY Name");

            // The query result is the item source. Name is shown and Id is the selected value.
            this.cboxState.ItemsSource = list;
            this.cboxState.DisplayMemberPath = "Name";
            this.cboxState.SelectedValuePath = "Id";
            this.cboxState.Text = "(Choose State)";


            // Status maps 0 to Inactive and 1 to Active. Unlike client type, no status is
            // preselected here.
            this.cboxItemStatus.Items.Add(new ComboItem
            {
                Value = 0,
                Text = "Inactive"
            });

            this.cboxItemStatus.Items.Add(new ComboItem
            {
                Value = 1,
                Text = "Active"
            });

            this.cboxItemStatus.DisplayMemberPath = "Text";
            this.cboxItemStatus.SelectedValuePath = "Value";
        }
    }
}

/*
 * Edits the bank details record of one account. On load it finds the existing record or starts a
 * new one and binds it as the page's DataContext. On Add it validates the form and replaces the
 * stored record with the edited one. The record lives in newItem, which the Loaded handler and
 * UpdateDetails share, so saving depends on Loaded having run first.
 */
using Simplify.Core.DataHelpers;
using Simplify.Core.Models;
using Simplify.UI.Helpers;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Simplify.UI.Pages
{
    /// <summary>
    /// Interaction logic for BankAccountsPage.xaml
    /// </summary>
    public partial class BankAccountsPage : Page
    {
        /// <summary>
        /// Record bound to the form; set in Loaded and written back by UpdateDetails.
        /// </summary>
        BankDetails newItem;

        public BankAccountsPage(int AccountId = 0)
        {
            InitializeComponent();

            Loaded += (s, e) =>
            {
                // There is at most one bank record per account. Select leaves an AccountId of 0
                // (the company's own) out of its filter, so the row is matched here.
                var res = Database.Select(new BankDetails() { AccountId = AccountId });
                var row = res.FirstOrDefault(a => (int)a["AccountId"] == AccountId);

                if (row == null)
                {
                    newItem = new BankDetails();
                }
                else
                {
                    newItem = BankDetails.GetData(row);
                }

                // Set after loading so that a newly created record is tied to the account passed
                // to the constructor.
                newItem.AccountId = AccountId;

                ResetBindings();
                this.DataContext = newItem;
            };

            btnAdd.Click += (s, e) => UpdateDetails();
            btnCancel.Click += (s, e) => { this.NavigationService.GoBack(); };
        }

        private void UpdateDetails()
        {
            if (!FormsValidatation.ValidateForm(this)) return;

            // Saving is a delete-then-insert of the record by its Id; the page goes back only when
            // Insert returns a positive count, and otherwise stays open with no message.
            Database.Delete(new BankDetails() { Id = newItem.Id });
            if (Database.Insert(newItem, false) > 0)
            {
                MsgBox.Information("Bank Account Details updated successfully.", "Update");
                this.NavigationService.GoBack();
            }
        }
        
        private void ResetBindings()
        {
            tbName.Text = "";
            tbName.Focus();
        }
    }
}

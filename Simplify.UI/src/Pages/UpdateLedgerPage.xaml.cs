/*
 * Edits an existing ledger. On Loaded it fills the parent-group and status combos, focuses the
 * name box and then binds the page to the passed-in LedgersExt. Update validates that item, writes
 * a Ledgers object built from five of its fields to the database and navigates back. Cancel goes
 * through the confirm-and-close helper.
 */
namespace Simplify.UI.Pages
{
    #region Using Directives.

    using System.Data;

    using System.Windows;
    using System.Windows.Controls;

    using Core.DataHelpers;
    using Core.Models;

    using UI.Helpers;

    #endregion

    public partial class UpdateLedgerPage : Page
    {
        private LedgersExt newItem = null;

        public UpdateLedgerPage(LedgersExt item)
        {
            // Stored before InitializeComponent. Nothing reads it until Loaded or a button click.
            this.newItem = item;
            this.InitializeComponent();
            this.Loaded += (s, e) =>
            {
                // The combos are filled before DataContext is set at the end of this handler, so
                // their items already exist when the bindings resolve.
                this.InitSetting();
                this.ResetBindings();
                this.DataContext = this.newItem;
            };


            this.btnUpdate.Click += (s, e) =>
            {
                this.UpdateDetails();
            };


            this.btnCancel.Click += (s, e) =>
            {
                Helpers.Helper.ConfirmAndClosePage(this);
            };
        }


        private void UpdateDetails()
        {
            // When the check fails or Database.Update returns false, the page stays open and
            // nothing else happens.
            if (FormsValidatation.ValidateLedgers(this.newItem, "Update"))
            {
                // If updated sucessfully.
                if (Database.Update(new Ledgers()
                {
                    Id = this.newItem.Id,
                    Name = this.newItem.Name,
                    GroupId = this.newItem.GroupId,
                    OpeningBalance = this.newItem.OpeningBalance,
                    Status = this.newItem.Status
                }))
                {
                    MsgBox.Information("Ledger updated successfully.", "Update");

                    // Go back to the list once updated.
                    this.NavigationService.GoBack();
                }
            }
        }


        private void ResetBindings()
        {
            this.tbName.Focus();
        }


        /// <summary>
        /// Loads source for the Combos.
        /// </summary>
        private void InitSetting()
        {
            // Each Groups row becomes one combo entry in name order, with Name as its text and Id
            // as its value. An empty table leaves the combo empty.
            foreach (IDataRecord item in Database.Query("SELECT * FROM Groups ORDER BY Name"))
            {
                Groups data = Groups.GetData(item);

                this.cboxParentNames.Items.Add(new ComboItem
                {
                    Text = data.Name,
                    Value = data.Id
                });
            }

            this.cboxParentNames.DisplayMemberPath = "Text";
            this.cboxParentNames.SelectedValuePath = "Value";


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

            // Status maps 0 to Inactive and 1 to Active, the same mapping the other update pages
            // use.
            this.cboxItemStatus.DisplayMemberPath = "Text";
            this.cboxItemStatus.SelectedValuePath = "Value";
        }
    }
}

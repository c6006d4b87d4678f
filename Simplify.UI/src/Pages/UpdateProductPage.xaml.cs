/*
 * Edits an existing product or service item. On Loaded it fills the type and status combos, stores
 * the passed-in Items instance and binds the page to it. Update validates that same instance,
 * saves it directly to the database and replaces it in the App.products cache. It then leaves the
 * page without a confirmation prompt.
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

    public partial class UpdateProductPage : Page
    {
        /// <summary>
        /// Assigned only in the Loaded handler, so it stays null until the page has loaded.
        /// </summary>
        private Items newItem = null;

        public UpdateProductPage(Items item)
        {
            this.InitializeComponent();


            this.Loaded += (s, e) =>
            {
                this.InitSetting();
                // This is the caller's object itself, not a copy. The cache replacement after
                // saving adds this same reference.
                newItem = item;
                this.ResetBindings();
                this.DataContext = newItem;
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
            // When validation fails or Database.Update returns false, the page stays open and the
            // cache is left untouched.
            if (FormsValidatation.ValidateItems(this.newItem, "Update"))
            {
                // If updated successfully.
                if (Database.Update(this.newItem))
                {
                    // Remove existing item from list.
                    foreach (Items product in App.products.ToList())
                    {
                        if (product.Id == this.newItem.Id)
                        {
                            App.products.Remove(product);
                        }
                    }

                    // The saved instance is appended, so after an update it sits at the end of the
                    // cache rather than at its old position.
                    App.products.Add(this.newItem);

                    MsgBox.Information("Product updated successfully.", "Update");
                    
                    // Don't ask for confirmation in order to close.
                    Helpers.Helper.GoBackOrClose(this, false, false);
                }
            }
        }


        private void ResetBindings()
        {
            this.cboxItemType.Focus();
        }


        /// <summary>
        /// Loads source for the Combos.
        /// </summary>
        private void InitSetting()
        {
            // Item type maps 0 to Product and 1 to Service. These combos are filled before
            // DataContext is set in Loaded.
            this.cboxItemType.Items.Add(new ComboItem
            {
                Value = 0,
                Text = "Product"
            });

            this.cboxItemType.Items.Add(new ComboItem
            {
                Value = 1,
                Text = "Service"
            });

            this.cboxItemType.DisplayMemberPath = "Text";
            this.cboxItemType.SelectedValuePath = "Value";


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

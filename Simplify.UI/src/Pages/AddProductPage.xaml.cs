/*
 * Lets the user enter a new product or service and save it. On Loaded the type and status combo
 * boxes are filled and a fresh Items object is bound. The Add button validates the form, inserts
 * the item and then binds another fresh object, so the form is ready for the next entry. Each
 * saved item is also appended to the shared App.products list, so list pages can show it without
 * querying the database again.
 */
using Simplify.Core.Helpers;
using Simplify.Core.Models;
using Simplify.UI.Pages;
using System;
using System.Windows;
using System.Windows.Controls;
using Simplify.UI.Helpers;
using Simplify.Core.DataHelpers;
using Simplify.Core;

namespace Simplify.UI.Pages
{
    /// <summary>
    /// Interaction logic for AddProductPage.xaml
    /// </summary>
    public partial class AddProductPage : Page
    {
        /// <summary>
        /// Item bound as the DataContext; it is replaced with a new object after each successful
        /// insert.
        /// </summary>
        private Items newItem;

        public AddProductPage()
        {
            InitializeComponent();
            btnAdd.Click += (s, e) =>
            {
                this.UpdateDetails();
            };

            btnCancel.Click += (s, e) =>
            {
                Helper.GoBackOrClose(this, false);
            };

            this.Loaded += (s, e) =>
            {
                InitSetting();
                this.ResetBindings();
            };

        }

        private void UpdateDetails()
        {
            // Both checks must pass; if either fails, the form and its values stay as they are.
            if (!FormsValidatation.ValidateForm(this)) return;
            if (!FormsValidatation.ValidateItems(newItem, "Add")) return;
            var id = Database.Insert(this.newItem, true);
            // Only a positive id counts as success; otherwise nothing is added to App.products and
            // no message is shown.
            if (id > 0)
            {
                this.newItem.Id = id;
                App.products.Add(this.newItem);
                MsgBox.Information("Product added successfully.", "Add");
                this.ResetBindings();
            }
        }

        void ResetBindings()
        {
            // The defaults select status Active (1) and type Product (0), with empty text fields,
            // zero amounts and a fixed expiry date.
            this.newItem = new Items() { Status = 1, Type = 0, Name = "", Description = "", HSNSAC = "", BatchNo = "", OpeningStockQuantity = 0, OpeningStockValue = 0, RetailPrice = 0, WholesalePrice = 0, Expiry = Convert.ToDateTime("1900-01-01 00:00:00") };
            this.DataContext = this.newItem;
            cboxItemType.Focus();
        }

        private void InitSetting()
        {
            cboxItemType.Items.Add(new ComboItem() { Value = 0, Text = "Product" });
            cboxItemType.Items.Add(new ComboItem() { Value = 1, Text = "Service" });
            cboxItemType.DisplayMemberPath = "Text";
            cboxItemType.SelectedValuePath = "Value";

            cboxItemStatus.Items.Add(new ComboItem() { Value = 0, Text = "Inactive" });
            cboxItemStatus.Items.Add(new ComboItem() { Value = 1, Text = "Active" });
            cboxItemStatus.DisplayMemberPath = "Text";
            cboxItemStatus.SelectedValuePath = "Value";
        }

        private void tboxCGST_LostFocus(object sender, RoutedEventArgs e)
        {
            decimal cgst;
            decimal.TryParse(tboxCGST.Text, out cgst);
            // SGST mirrors CGST and IGST is twice CGST, so 9 gives SGST 9 and IGST 18; text that
            // does not parse leaves cgst at 0, so both fields become 0.
            tboxSGST.Text = cgst.ToString();
            tboxIGST.Text = (cgst * 2).ToString();
        }
    }
}

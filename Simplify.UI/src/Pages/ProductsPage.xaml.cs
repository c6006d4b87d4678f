/*
 * Shows the shared App.products list sorted for browsing, with opening, deleting, text filtering
 * and Excel import. RefreshDataSource does not query the database; it only re-sorts App.products.
 * Any change made directly in the database must therefore be followed by reloading App.products
 * with Items.GetList before refreshing, as the import and delete paths do. The new-product page
 * adds to the same list, so a refresh after returning shows the added items.
 */
using Simplify.Core;
using Simplify.Core.DataHelpers;
using Simplify.Core.Helpers;
using Simplify.Core.Models;
using Simplify.UI.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Simplify.UI.Pages
{
    /// <summary>
    /// Interaction logic for ProductsPage.xaml
    /// </summary>
    public partial class ProductsPage : Page
    {
        public ProductsPage()
        {
            InitializeComponent();
            btnNew.Click += (s, e) =>
            {
                NavigationService.Navigate(new AddProductPage());
            };

            this.btnClose.Click += (s, e) =>
            {
                Helper.GoBackOrClose(this, true);
            };

            tbSearchBox.LostFocus += TbSearchBox_LostFocus;

            lboxItems.KeyDown += (s, e) =>
            {
                if (e.Key == System.Windows.Input.Key.Return) LoadItem();
                else if (e.Key == System.Windows.Input.Key.Delete) this.DeleteSelectedItems();
            };
            lboxItems.MouseDoubleClick += (s, e) =>
            {
                LoadItem();
            };

            this.Loaded += (s, e) =>
            {
                this.RefreshDataSource();
                lboxItems.Focus();
            };

            btnImport.Click += (s, e) =>
            {
                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
                // Only .xls files are offered in the dialog.
                dlg.Filter = "Excel *.xls|*.xls";
                bool? result = dlg.ShowDialog();
                if (result == true)
                {
                    try
                    {
                        // The file is parsed first so the user can confirm the product count
                        // before anything is written.
                        List<Items> items = ImportHelper.importItems(dlg.FileName);
                        if (!MsgBox.Question($"{items.Count.ToString()} products found in this import file. Import process can't be reverted. Do you want to continue with import?", "Import Products")) return;
                        // The count reported afterwards is BulkInsert's return value, not the
                        // number of parsed rows.
                        int imported = Database.BulkInsert<Items>(items, true);
                        // Reloading the cache from the database makes the imported rows appear in
                        // the list.
                        App.products = Items.GetList();
                        MsgBox.Information($"{imported} products imported successfully.", "Import Products");
                        RefreshDataSource();
                    }
                    catch (Exception ex)
                    {
                        // Errors from parsing, inserting or reloading all end up here and are
                        // shown as a message.
                        MsgBox.Error(ex.Message, "Error");
                    }
                }
            };
        }

        /// <summary>
        /// Sorted copy of App.products that is currently bound; the search filter works from it.
        /// </summary>
        public List<Items> dataSource;

        void RefreshDataSource()
        {
            // Higher Status values come first, then names in ascending order; ToList builds a new
            // list, so App.products itself is not reordered.
            dataSource = App.products.OrderByDescending(a => a.Status).ThenBy(a => a.Name).ToList();
            lboxItems.ItemsSource = dataSource;
        }

        private void DeleteSelectedItems()
        {
            if (!MsgBox.Question("Do you want to delete all selected items in the list?", "Delete")) return;
            foreach (Items item in lboxItems.SelectedItems)
            {
                // Only the Id is set on the object passed to Delete.
                Database.Delete(new Items() { Id = item.Id });
            }
            // The database changed directly, so the cache is reloaded before re-sorting.
            App.products = Items.GetList();
            RefreshDataSource();
        }

        protected void LoadItem()
        {
            Items item = (Items)lboxItems.SelectedItem;
            // With nothing selected, Enter or a double-click does nothing.
            if (item == null) return;
            NavigationService.Navigate(new UpdateProductPage(item));
        }

        private void TbSearchBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Same lost-focus, case-insensitive filter as the ledger list, but it matches on name
            // or HSNSAC code.
            if (tbSearchBox.Text != "")
            {
                string search = tbSearchBox.Text.ToLower();
                lboxItems.ItemsSource = dataSource.Where(a => a.Name.ToLower().Contains(search) || a.HSNSAC.ToLower().Contains(search));
                return;
            }
            else if (tbSearchBox.Text == "")
            {
                lboxItems.ItemsSource = dataSource;
                return;
            }
        }
    }
}

/*
 * Shows every stored purchase invoice in a list and navigates to the add or update page. The list
 * loads on Loaded and reloads after deletions. Return or double-click opens the selected invoice.
 * Delete removes its posted entries, its header and its detail rows. The search box filters the
 * in-memory list when it loses focus.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Simplify.Core.DataHelpers;
using Simplify.Core.Models;
using Simplify.UI.Helpers;

namespace Simplify.UI.Pages
{
    /// <summary>
    /// Interaction logic for PurchasesPage.xaml
    /// </summary>
    public partial class PurchasesPage : Page
    {
        /// <summary>
        /// The full, unfiltered list. Searches filter from it, and clearing the search restores it.
        /// </summary>
        ObservableCollection<Purchases> dataSource;
        public PurchasesPage()
        {
            InitializeComponent();
            btnNew.Click += (s, e) =>
            {
                NavigationService.Navigate(new AddPurchasePage());
            };
            btnClose.Click += (s, e) =>
            {
                Helper.GoBackOrClose(this, true, false);
            };
            tbSearchBox.LostFocus += TbSearchBox_LostFocus;
            lboxItems.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Return)
                {
                    LoadItem();
                }
                else if (e.Key == Key.Delete)
                {
                    DeleteSelectedItems();
                }
            };
            lboxItems.MouseDoubleClick += (s, e) =>
            {
                LoadItem();
            };
            Loaded += (s, e) =>
            {
                RefreshDataSource();
                lboxItems.Focus();
            };
        }

        void RefreshDataSource()
        {
            // Rows are sorted by Status, highest first, and then by newest invoice number.
            var querytable = Database.Query("SELECT * FROM Purchases ORDER BY Status DESC, InvoiceNo DESC");
            dataSource = new ObservableCollection<Purchases>();
            foreach (IDataRecord row in querytable)
            {
                var a = Purchases.GetData(row);
                dataSource.Add(a);
            }
            lboxItems.ItemsSource = dataSource;
        }

        private void DeleteSelectedItems()
        {
            if (!MsgBox.Question("Do you want to delete all selected items in the list?", "Delete")) return;
            var items = lboxItems.SelectedItems;
            // For each selected invoice, posted entries are removed by series and invoice number,
            // the header is deleted by Id, and detail rows are deleted by PurchaseId. The list
            // reloads only after every selected invoice is handled.
            foreach (Purchases x in items)
            {
                Transactions.RemovePosted(Core.TransactionType.Purchases, x.Series, x.InvoiceNo);
                Database.Delete(new Purchases { Id = x.Id });
                Database.Query("DELETE FROM PurchaseDetails WHERE PurchaseId=" + x.Id);
            }
            RefreshDataSource();
        }

        protected void LoadItem()
        {
            var item = (Purchases)lboxItems.SelectedItem;
            if (item == null) return;
            NavigationService.Navigate(new UpdatePurchasePage(item));
        }

        /// <summary>
        /// Matching is a case-insensitive substring test, except for the invoice number, which must
        /// match exactly. For example, "12" finds invoice 12 but not invoice 120, yet it does match
        /// a supplier invoice "A-120". An empty box restores the full list.
        /// </summary>
        private void TbSearchBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (tbSearchBox.Text != "")
            {
                var search = tbSearchBox.Text.ToLower();
                lboxItems.ItemsSource = dataSource.Where(a => a.BilledTo.Name.ToLower().Contains(search)
                || a.BilledTo.GSTin.ToLower().Contains(search)
                || a.InvoiceNo.ToString() == search
                || a.SupplierInvNo.ToLower().Contains(search)
                || a.ERNo.ToLower().Contains(search)
                || a.AdvanceReceiptNo.ToLower().Contains(search)
                );
            }
            else if (tbSearchBox.Text == "")
            {
                lboxItems.ItemsSource = dataSource;
            }
        }
    }
}

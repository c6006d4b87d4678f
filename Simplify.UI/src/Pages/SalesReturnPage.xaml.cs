/*
 * Lists every sales return and sends the user to the related pages. New opens AddSaleReturnPage,
 * and Enter or a double-click opens UpdateSaleReturnPage for the selected return. Print renders
 * the selected return's invoice as HTML into PrintPage. The full list is loaded into dataSource
 * when the page loads; the search box filters it, and Delete reloads it from the database after
 * removing rows.
 */
using Simplify.Core.DataHelpers;
using Simplify.Core.Models;
using Simplify.Reports;
using Simplify.UI.Helpers;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;

namespace Simplify.UI.Pages
{
    /// <summary>
    /// Interaction logic for SalesReturnPage.xaml
    /// </summary>
    public partial class SalesReturnPage
    {
        /// <summary>
        /// Unfiltered list loaded from the database; search results are always drawn from it, so
        /// one search never narrows the next.
        /// </summary>
        private ObservableCollection<SalesReturn> dataSource;

        public SalesReturnPage()
        {
            InitializeComponent();

            btnNew.Click += (s, e) =>
            {
                NavigationService.Navigate(new AddSaleReturnPage());
            };
            btnClose.Click += (s, e) => Helper.GoBackOrClose(this, true, false);
            tbSearchBox.LostFocus += TbSearchBox_LostFocus;
            lboxItems.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Return) LoadItem();
                else if (e.Key == Key.Delete) DeleteSelectedItems();
            };
            lboxItems.MouseDoubleClick += (s, e) => LoadItem();
            Loaded += (s, e) =>
            {
                RefreshDataSource();
                lboxItems.Focus();
            };
            btnPrint.Click += (s, e) =>
            {
                var salesReturn = (SalesReturn)lboxItems.SelectedItem;
                if (salesReturn == null) return;
                // A failure while building the invoice shows its source, target site and message,
                // and the page stays open.
                try
                {
                    string html = PrintInvoices.SelectedSalesReturnInvoice(salesReturn.Id);
                    NavigationService.Navigate(new PrintPage(html, "Print"));
                }
                catch (Exception ex)
                {
                    MsgBox.Error($"Source: {ex.Source}\nTarget Site: {ex.TargetSite}\nMessage: {ex.Message}", "Error while printing ...");
                }
            };
        }

        private void RefreshDataSource()
        {
            // Sorted by Status descending, then by invoice number descending within each status.
            dataSource = new ObservableCollection<SalesReturn>(Database.GetList<SalesReturn>().OrderByDescending(a => a.Status).ThenByDescending(a => a.InvoiceNo));
            lboxItems.ItemsSource = dataSource;
        }

        private void DeleteSelectedItems()
        {
            if (!MsgBox.Question("Do you want to delete all selected items in the list?", "Delete")) return;
            foreach (SalesReturn item in lboxItems.SelectedItems)
            {
                // For each selected return, three deletes run in order: ledger transactions of
                // Type 8 whose ReferenceNo equals the invoice number, then the header row by Id,
                // then its detail rows.
                Database.Query($"DELETE FROM Transactions WHERE Type=8 AND ReferenceNo='{item.InvoiceNo}'");
                Database.Delete(new SalesReturn { Id = item.Id });
                Database.Query("DELETE FROM SaleReturnDetails WHERE SalesReturnId=" + item.Id);
            }
            // Reloading from the database also drops any search filter in effect.
            RefreshDataSource();
        }

        protected void LoadItem()
        {
            var item = (SalesReturn)lboxItems.SelectedItem;
            if (item == null) return;
            NavigationService.Navigate(new UpdateSaleReturnPage(item));
        }

        private void TbSearchBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (tbSearchBox.Text != "")
            {
                string search = tbSearchBox.Text.ToLower();
                // Name, GSTin, original invoice number, ER number and advance receipt number match
                // on a case-insensitive substring. The invoice number must equal the search text
                // exactly, so 12 matches invoice 12 but not 112. The filter runs when the box
                // loses focus, and an empty box restores the full list.
                lboxItems.ItemsSource = dataSource.Where(a => a.BilledTo.Name.ToLower().Contains(search) ||
                a.BilledTo.GSTin.ToLower().Contains(search) || a.InvoiceNo.ToString() == search || a.OriginalInvNo.ToLower().Contains(search) ||
                a.ERNo.ToLower().Contains(search) || a.AdvanceReceiptNo.ToLower().Contains(search));

            }
            else if (tbSearchBox.Text == "")
                lboxItems.ItemsSource = dataSource;
        }

    }
}

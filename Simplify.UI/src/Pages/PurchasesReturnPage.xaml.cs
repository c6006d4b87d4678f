/*
 * Lists the stored purchase returns and lets the user open, print, delete or search them. The list
 * is loaded once into `dataSource`, sorted by status and invoice number, and is reloaded after
 * deletes. Search filters that in-memory copy when the search box loses focus. New entries and
 * edits are made on separate pages reached by navigation.
 */
using Simplify.Core;
using Simplify.Core.DataHelpers;
using Simplify.Core.Models;
using Simplify.Reports;
using Simplify.UI.Helpers;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;

namespace Simplify.UI.Pages
{
    public partial class PurchasesReturnPage : Page
    {
        /// <summary>
        /// Full list from the database; search filters this copy rather than querying again.
        /// </summary>
        ObservableCollection<PurchasesReturn> dataSource;

        public PurchasesReturnPage()
        {
            InitializeComponent();

            btnNew.Click += (s, e) => { this.NavigationService.Navigate(new AddPurchaseReturnPage()); };
            btnClose.Click += (s, e) => { Helper.GoBackOrClose(this, true, false); };
            tbSearchBox.LostFocus += TbSearchBox_LostFocus;
            lboxItems.KeyDown += (s, e) => { if (e.Key == Key.Enter) LoadItem(); else if (e.Key == Key.Delete) DeleteSelectedItems(); };
            lboxItems.MouseDoubleClick += (s, e) => { LoadItem(); };

            Loaded += (s, e) =>
            {
                RefreshDataSource();
                lboxItems.Focus();
            };

            btnPrint.Click += (s, e) =>
            {
                // Printing works only on the selected return; any exception is shown with its
                // source, target site and message.
                PurchasesReturn purchase = (PurchasesReturn)lboxItems.SelectedItem;
                if (purchase == null) return;
                try
                {
                    string res = PrintInvoices.SelectedPurchasesReturnInvoice(purchase.Id);
                    NavigationService.Navigate(new PrintPage(res, "Print"));
                }
                catch (Exception ex)
                {
                    MsgBox.Error("Source: " + ex.Source + "\nTarget Site: " + ex.TargetSite + "\nMessage: " + ex.Message, "Error while printing ...");
                }
            };
        }

        private void RefreshDataSource()
        {
            // Higher Status sorts first, then higher invoice numbers: a status 1 row comes before
            // status 0, and invoice 12 before 11.
            dataSource = new ObservableCollection<PurchasesReturn>(Database.GetList<PurchasesReturn>().OrderByDescending(a => a.Status).ThenByDescending(a => a.InvoiceNo));
            lboxItems.ItemsSource = dataSource;
        }

        private void DeleteSelectedItems()
        {
            if (!MsgBox.Question("Do you want to delete all selected items in the list?", "Delete"))
                return;

            // For each selected return, deletes its transactions by type and invoice number, its
            // header by Id and its detail rows by PurchasesReturnId.
            foreach (var item in lboxItems.SelectedItems)
            {
                Database.Query(string.Format("DELETE FROM Transactions WHERE Type={0} AND ReferenceNo='{1}'", (int)TransactionType.PurchasesReturn, ((PurchasesReturn)item).InvoiceNo));
                Database.Delete(new PurchasesReturn() { Id = ((PurchasesReturn)item).Id });
                Database.Query("DELETE FROM PurchaseReturnDetails WHERE PurchasesReturnId=" + ((PurchasesReturn)item).Id);
            }

            // Reloads from the database so the deleted rows leave the list.
            RefreshDataSource();
        }

        protected void LoadItem()
        {
            // Enter and double-click both open the selected return for editing; nothing happens
            // without a selection.
            var item = (PurchasesReturn)lboxItems.SelectedItem;
            if (item != null)
                this.NavigationService.Navigate(new UpdatePurchaseReturnPage(item));
        }

        private void TbSearchBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Matching ignores case and uses substrings, except InvoiceNo, which must match
            // exactly: "12" finds invoice 12 but not 112. Empty text restores the full list.
            if (tbSearchBox.Text != "")
            {
                var search = tbSearchBox.Text.ToLower();
                lboxItems.ItemsSource = dataSource.Where(a =>
                    a.BilledTo.Name.ToLower().Contains(search) ||
                    a.BilledTo.GSTin.ToLower().Contains(search) ||
                    a.InvoiceNo.ToString() == search ||
                    a.OriginalInvNo.ToLower().Contains(search) ||
                    a.ERNo.ToLower().Contains(search) ||
                    a.AdvanceReceiptNo.ToLower().Contains(search));
            }
            else if (tbSearchBox.Text == "")
                lboxItems.ItemsSource = dataSource;
        }
    }
}

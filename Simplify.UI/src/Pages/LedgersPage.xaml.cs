/*
 * Lists ledgers from the Ledgers table with their group names. Enter or a double-click opens the
 * selected ledger for editing, Delete removes the selected ledgers, and the search box filters the
 * list. RefreshDataSource rebuilds the dataSource field on load and after deletes. The search
 * filter reads that field, so it works on the last loaded rows and does not query again.
 */
using Simplify.UI.Helpers;
using Simplify.Core.Models;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Simplify.Core.DataHelpers;
using System.Data;
using System;
using Simplify.Core;

namespace Simplify.UI.Pages
{
    /// <summary>
    /// Interaction logic for LedgersPage.xaml
    /// </summary>
    public partial class LedgersPage : Page
    {
        /// <summary>
        /// Full unfiltered list; the ListBox shows either this list or a filtered view of it.
        /// </summary>
        private List<SearchLedger> dataSource;

        public LedgersPage()
        {
            InitializeComponent();
            this.btnNew.Click += (s, e) =>
            {
                NavigationService.Navigate(new AddLedgerPage());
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
        }

        private void RefreshDataSource()
        {
            // Higher Status values sort first, then names in ascending order.
            IEnumerable<IDataRecord> records = Database.Query("SELECT * FROM Ledgers ORDER BY Status DESC, Name ASC");
            // Groups are loaded once, so each ledger's group is looked up in memory rather than
            // with a query per row.
            List<Groups> grps = Groups.GetList();

            dataSource = new List<SearchLedger>();
            foreach (IDataRecord dr in records)
            {
                Ledgers led = Ledgers.GetData(dr);
                SearchLedger item = SearchLedger.Convert(led);
                // A ledger whose group was deleted gets an empty group name.
                item.GroupName = grps.Where(a => a.Id == item.GroupId).FirstOrDefault()?.Name ?? "";
                dataSource.Add(item);
            }
            lboxItems.ItemsSource = dataSource;
        }

        private void DeleteSelectedItems()
        {
            if (!MsgBox.Question("Do you want to delete all selected items in the list?", "Delete")) return;
            foreach (SearchLedger item in lboxItems.SelectedItems)
            {
                // Ledgers with Id 1 or 2 are skipped, so selecting them deletes nothing and gives
                // no notice.
                if (item.Id != 1 && item.Id != 2) Database.Delete(new Ledgers() { Id = item.Id });
            }
            // Reloading from the database removes the deleted rows and also drops any active
            // search filter.
            RefreshDataSource();
        }

        protected void LoadItem()
        {
            SearchLedger item = (SearchLedger)lboxItems.SelectedItem;
            if (item == null) return;
            // Converted to LedgersExt because UpdateLedgerPage takes that type.
            LedgersExt led = LedgersExt.Convert(item);
            NavigationService.Navigate(new UpdateLedgerPage(led));
        }

        private void TbSearchBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Filtering runs when the box loses focus, not on each keystroke, and matches
            // case-insensitively on name or group name; for example, "BANK" matches a ledger named
            // "Bank Charges".
            if (tbSearchBox.Text != "")
            {
                string search = tbSearchBox.Text.ToLower();
                // The result is a deferred query over dataSource, evaluated when the ListBox
                // enumerates it.
                lboxItems.ItemsSource = dataSource.Where(a => a.Name.ToLower().Contains(search) || a.GroupName.ToLower().Contains(search));
                return;
            }
            else if(tbSearchBox.Text == "")
            {
                lboxItems.ItemsSource = dataSource;
                return;
            }
        }
    }
}

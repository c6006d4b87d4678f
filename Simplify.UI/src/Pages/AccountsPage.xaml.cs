/*
 * Lists client accounts from the in-memory App.accounts cache and lets the user add, open, delete,
 * search and import them. Each account is shown with its ledger group, state name and group label.
 * RefreshDataSource builds dataSource, the full list, and the search box filters from it and
 * restores it. Delete and import both write to the database. Each then reloads App.accounts with
 * Accounts.GetList before refreshing, because the list is built from that cache and not read
 * directly.
 */
namespace Simplify.UI.Pages
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Navigation;
    using Simplify.Core.Models;
    using Simplify.UI.Helpers;
    using System.Collections.Generic;
    using System.Linq;
    using System.Data;
    using Simplify.Core.DataHelpers;
    using Microsoft.Win32;
    using Simplify.Core.Helpers;

    /// <summary>
    /// Interaction logic for AccountsPage.xaml
    /// </summary>
    public partial class AccountsPage : Page
    {
        /// <summary>
        /// Holds the full, unfiltered list from the last refresh. The search box always filters
        /// from this list, so the list box can show a subset without losing rows.
        /// </summary>
        public List<SearchAccount> dataSource;

        public AccountsPage()
        {
            this.InitializeComponent();
            this.btnNew.Click += (s, e) => this.NavigationService.Navigate(new AddAccountPage());
            this.btnClose.Click += (s, e) => Helper.GoBackOrClose(this, true, false);
            this.tbSearchBox.LostFocus += TbSearchBox_LostFocus;           
            this.lboxItems.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Enter)
                {
                    this.LoadItem();
                }
                else if (e.Key == Key.Delete)
                {
                    this.DeleteSelectedItems();
                }
            };
            this.lboxItems.MouseDoubleClick += (s, e) => this.LoadItem();
            // The list is built on Loaded rather than in the constructor, so it is rebuilt from
            // the current cache each time the page is loaded.
            this.Loaded += (s, e) => 
            {
                this.RefreshDataSource();
                this.lboxItems.Focus();
            };
            this.btnImport.Click += (s, e) =>
            {
                var dialog = new OpenFileDialog { Filter = "Excel *.xls|*.xls" };
                if (dialog.ShowDialog() == true)
                {
                    try
                    {
                        var data = ImportHelper.importAccounts(dialog.FileName);
                        // Nothing is written until the user confirms the record count read from
                        // the file.
                        if (!MsgBox.Question(
                            data.Count + " accounts found in this import file. Import process can't be reverted. Do you want to continue with import?",
                            "Import Accounts"))
                            return;
                        int import = 0;
                        foreach (var acc in data)
                        {
                            // Add acc data to ledger
                            int groupId = acc.LedgerId == 1 ? 11 : 4;

                            // The imported LedgerId only acts as a type flag: 1 maps to group 11
                            // (listed as Customer on the add page) and anything else maps to 4
                            // (Supplier). The field is then overwritten with the Id of the ledger
                            // created here. The file's CreditAmount becomes the ledger's opening
                            // balance and is zeroed on the account, so e.g. 500 ends up only on
                            // the ledger.
                            int newAcc = Database.Insert(new Ledgers() {
                                Name = acc.Name,
                                GroupId = groupId,
                                OpeningBalance = acc.CreditAmount,
                                Status = acc.Status
                            }, true);
                            acc.LedgerId = newAcc;
                            acc.CreditAmount = 0;
                            import++;
                        }
                        // Accounts are inserted in one batch after every ledger exists, so each
                        // one already carries its new LedgerId.
                        Database.BulkInsert(data, true);
                        App.accounts = Accounts.GetList();
                        MsgBox.Information(import + " accounts imported successfully.", "Import Accounts");
                        RefreshDataSource();
                    }
                    catch (Exception ex)
                    {
                        // Any exception while reading the file or saving is shown as a message and
                        // not rethrown.
                        MsgBox.Error(ex.Message, "Error");
                    }
                }
            };
        }

        /// <summary>
        /// Sorts the cache with higher Status values first, then by Name. Each account's ledger row
        /// supplies ClientType from its GroupId. A StateId of 0 shows as "-", and the group label
        /// comes from Helper.ClientTypeName.
        /// </summary>
        private void RefreshDataSource()
        {
            var accounts = App.accounts.OrderByDescending(a => a.Status).ThenBy(a => a.Name).ToList();
            var ledgers = Database.Select(new Ledgers());
            dataSource = new List<SearchAccount>();
            foreach (var account in accounts)
            {
                // Set the backing ledger group
                var acc = SearchAccount.Convert(account);
                acc.ClientType = (int)ledgers.Where(a => (int)a["Id"] == account.LedgerId).FirstOrDefault()["GroupId"];
                acc.StateName = account.StateId == 0 ? "-" : 
                    App.states.Where(a => a.Id == account.StateId).FirstOrDefault().Name;
                acc.ClientTypeName = Helper.ClientTypeName(acc.ClientType);
                dataSource.Add(acc);    
            }
            // Replaces any filtered view; the search text is not applied again.
            this.lboxItems.ItemsSource = dataSource;
        }

        /// <summary>
        /// Deletes each selected row by Id only, then reloads the cache and rebuilds the list so
        /// removed accounts disappear.
        /// </summary>
        private void DeleteSelectedItems()
        {
            if (!MsgBox.Question("Do you want to delete all selected items in the list?", "Delete"))
                return;
            var selectedItems = this.lboxItems.SelectedItems;
            foreach (var item in selectedItems)
            {
                Database.Delete(new Accounts { Id = ((Accounts)item).Id });
            }
            App.accounts = Accounts.GetList();
            RefreshDataSource();
        }

        // Load a transaction item to edit
        protected void LoadItem()
        {
            var selected = this.lboxItems.SelectedItem as Accounts;
            if (selected == null)
            {
                return;
            }
            // The selected row is converted to AccountsExt because that is what the update page
            // takes.
            var item = AccountsExt.Convert(selected);
            this.NavigationService.Navigate(new UpdateAccountPage(item));
        }

        #region Search Box operations
        /// <summary>
        /// Filters when the box loses focus, not on each keystroke. It is a case-insensitive
        /// substring match over name, city, phone, mobile, GSTin, PAN and group label; e.g. "ram"
        /// matches any account whose name or city contains "Ram". An empty box shows the full list
        /// again as a fresh copy.
        /// </summary>
        private void TbSearchBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (this.tbSearchBox.Text != "")
            {
                var search = this.tbSearchBox.Text.ToLower();
                var result = from a in this.dataSource
                             where
                                 a.Name.ToLower().Contains(search) ||
                                 a.City.ToLower().Contains(search) ||
                                 a.Phone.ToLower().Contains(search) ||
                                 a.Mobile.ToLower().Contains(search) ||
                                 a.GSTin.ToLower().Contains(search) ||
                                 a.PAN.ToLower().Contains(search) ||
                                 a.ClientTypeName.ToLower().Contains(search)
                             select a;
                this.lboxItems.ItemsSource = result.ToList();
            }
            else if (this.tbSearchBox.Text == "")
            {
                this.lboxItems.ItemsSource = this.dataSource.ToList();
            }
        }
        #endregion
    }
}

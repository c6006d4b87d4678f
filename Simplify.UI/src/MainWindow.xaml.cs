/*
 * Builds the main window after loading the company's profile and its account, product and state
 * lists into App's static fields, which the pages read. Menu clicks then replace pagesFrame's
 * content with a new page chosen by the item's Tag, or a report dialog titled by its Header.
 * Closing the window runs a backup for the profile.
 */
using Simplify.Core;
using Simplify.Core.DataHelpers;
using Simplify.Core.Models;
using Simplify.UI.Pages;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Simplify.UI
{
    /// <summary>
    /// The main window: a menu that opens the program's pages in pagesFrame. It opens the company
    /// file that Database.Filename names and backs it up when it closes.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            // Only the first profile row is used. With no row, App.profile is null and reading its
            // Name below throws NullReferenceException.
            App.profile = Database.GetList<Profile>().FirstOrDefault();
            App.accounts = Accounts.GetList();
            App.products = Items.GetList();
            App.states = States.GetList();
            Title = App.AppName + " - " + App.profile.Name;
            // The lambda reads App.profile when the window closes, not when it opens, so it backs
            // up whatever profile the field holds at that time.
            Closing += (s, e) => BackupDatabase.PerformBackup(App.profile);
        }

        private void OpenPage(object sender, RoutedEventArgs e)
        {
            // Tag must be a string, or the cast throws. An unknown tag leaves the current page in
            // place, and each click builds a new page, discarding the shown one.
            switch ((string)((MenuItem)sender).Tag)
            {
                case "Sales": pagesFrame.Content = new SalesPage(); break;
                case "SalesReturn": pagesFrame.Content = new SalesReturnPage(); break;
                case "Purchases": pagesFrame.Content = new PurchasesPage(); break;
                case "PurchasesReturn": pagesFrame.Content = new PurchasesReturnPage(); break;
                case "Receipts": pagesFrame.Content = new TransactionsPage(TransactionType.Receipts); break;
                case "Payments": pagesFrame.Content = new TransactionsPage(TransactionType.Payments); break;
                case "Journal": pagesFrame.Content = new TransactionsPage(TransactionType.Journal); break;
                case "Contra": pagesFrame.Content = new TransactionsPage(TransactionType.Contra); break;
                case "Accounts": pagesFrame.Content = new AccountsPage(); break;
                case "Groups": pagesFrame.Content = new GroupsPage(); break;
                case "Ledgers": pagesFrame.Content = new LedgersPage(); break;
                case "Products": pagesFrame.Content = new ProductsPage(); break;
                case "Profile": pagesFrame.Content = new ProfilePage(); break;
                case "SplitCompany": pagesFrame.Content = new SplitCompany(); break;
            }
        }

        /// <summary>
        /// The menu text is the report's title, which the report dialog and ReportHelpers read.
        /// </summary>
        private void OpenReport(object sender, RoutedEventArgs e)
        {
            pagesFrame.Content = new ReportDialogPage(this, (string)((MenuItem)sender).Header);
        }
    }
}

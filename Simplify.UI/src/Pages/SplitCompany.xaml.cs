/*
 * Closes one fiscal year and starts the next in the same database file, after backing the file up
 * into a folder named for the old year. ProcessCompanySplit runs every step synchronously on the
 * UI thread: confirmation, backup, carrying ledger balances and stock forward as opening figures,
 * deleting the year's transactions, and optionally deleting products, customers and suppliers. It
 * then advances the profile's fiscal start, records both years in companies.dat for CompanyWindow,
 * and shuts the application down.
 */
using Simplify.Core.DataHelpers;
using Simplify.Core.Helpers;
using Simplify.Core.Models;
using Simplify.Reports;
using Simplify.UI.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Simplify.UI.Pages
{
    /// <summary>
    /// Interaction logic for SplitCompany.xaml
    /// </summary>
    public partial class SplitCompany : Page
    {
        public SplitCompany()
        {
            InitializeComponent();
            btnProcess.Click += (s, e) => ProcessCompanySplit();
            btnCancel.Click += (s, e) => Helper.GoBackOrClose(this, true, false);
        }

        void ProcessCompanySplit()
        {
            var profile = App.profile;
            var nextFiscal = profile.Fiscal.AddYears(1);
            var nextFiscalString = nextFiscal.DateTimeToFiscalString();
            var oldFiscalString = profile.Fiscal.DateTimeToFiscalString();
            var fiscalStart = profile.Fiscal;
            // Example: a fiscal start of 1 Apr 2023 gives nextFiscal 1 Apr 2024 and a period from
            // 1 Apr 2023 00:00:00 to 31 Mar 2024 23:59:59, so records at any time on the last day
            // fall inside the year.
            var fiscalEnd = profile.Fiscal.AddYears(1).AddDays(-1);
            fiscalEnd = new DateTime(fiscalEnd.Year, fiscalEnd.Month, fiscalEnd.Day, 23, 59, 59);

            // The processing panel replaces the confirmation panel before the question is asked. A
            // No answer puts both panels and the button back.
            spConfirmation.Visibility = Visibility.Collapsed;
            spProcessing.Visibility = Visibility.Visible;
            btnProcess.IsEnabled = false;

            if (!MsgBox.Question($"Do you want to split this company for the next fiscal {nextFiscalString}?", "Split Company"))
            {
                spConfirmation.Visibility = Visibility.Visible;
                spProcessing.Visibility = Visibility.Collapsed;
                btnProcess.IsEnabled = true;
                return;
            }

            // The checkboxes are read only after confirmation. pi, ci and si keep the matching
            // records, and ppi clears negative carried stock.
            bool pi = cbxProductInformation.IsChecked.Value, 
                ppi = cbxNegativeProductInformation.IsChecked.Value, 
                ci = cbxCustomerInformation.IsChecked.Value, 
                si = cbxSupplierInformation.IsChecked.Value;

            tbProcess.Text = "Making copy of the current Database ...";

            var dir = System.IO.Path.GetDirectoryName(Database.Filename);
            var file = System.IO.Path.GetFileName(Database.Filename);

            string oldDBFolder = System.IO.Path.Combine(dir, oldFiscalString);

            if (!System.IO.Directory.Exists(oldDBFolder))
            {
                System.IO.Directory.CreateDirectory(oldDBFolder);
            }

            // The copy overwrites, so repeating a split for the same year replaces the earlier
            // backup. The live file stays in use and becomes the new year.
            System.IO.File.Copy(Database.Filename, System.IO.Path.Combine(oldDBFolder, file), true);

            tbProcess.Text = "Updating Ledger Balances ...";

            // Closing balances for the period become opening balances only for ledgers whose group
            // has Type at most 2. Balances with no matching ledger are skipped.
            var balances = BalanceViewModel.GetLedgerBalances(fiscalStart, fiscalEnd, 0);
            var larray = Database.Result<Ledgers>(Database.Query(@"SELECT * FROM LEDGERS WHERE GroupId IN (SELECT Id FROM GROUPS WHERE Type<=2)")).ToList();
            foreach (var item in balances)
            {
                var ledger = larray.Find(a => a.Id == item.Id);
                if (ledger != null)
                {
                    ledger.OpeningBalance = item.Balance;
                    Database.Update(ledger);
                }
            }

            tbProcess.Text = "Updating Product Information ...";           

            var stockBalances = ClosingStockReport.ClosingStockBalances(fiscalStart, fiscalEnd);
            var itemArray = Database.Result<Items>(Database.Query(@"SELECT * FROM Items")).ToList();
            // Every item's opening stock is zeroed first, so items absent from the closing stock
            // report start the new year at zero.
            Database.NonQuery("UPDATE Items SET OpeningStockQuantity=0, OpeningStockValue=0");
            foreach (var item in stockBalances)
            {
                var itemData = itemArray.Find(a => a.Id == item.Id);
                if (itemData != null)
                {
                    itemData.OpeningStockQuantity = item.Closing;
                    itemData.OpeningStockValue = item.LastPrice;
                    // With the negative-stock option checked, an item closing below zero, for
                    // example at -5, starts at 0 quantity and 0 value instead.
                    if (ppi && item.Closing < 0)
                    {
                        itemData.OpeningStockQuantity = 0;
                        itemData.OpeningStockValue = 0;
                    }
                    Database.Update(itemData);
                }
            }

            tbProcess.Text = "Removing Old Transactions ...";

            // These deletes come after both carry-forward passes have read the year's figures. The
            // backup copy still holds the removed rows.
            Database.NonQuery("DELETE FROM Transactions");
            Database.NonQuery("DELETE FROM Sales");
            Database.NonQuery("DELETE FROM SalesReturn");
            Database.NonQuery("DELETE FROM SaleDetails");
            Database.NonQuery("DELETE FROM SaleReturnDetails");
            Database.NonQuery("DELETE FROM Purchases");
            Database.NonQuery("DELETE FROM PurchasesReturn");
            Database.NonQuery("DELETE FROM PurchaseDetails");
            Database.NonQuery("DELETE FROM PurchaseReturnDetails");

            if (!pi)
            {
                tbProcess.Text = "Removing Old Products Information ...";
                // This runs after the item update above, so when products are not kept, the
                // carried stock figures go with the items.
                Database.NonQuery("DELETE FROM Items");
            }

            if (!ci)
            {
                tbProcess.Text = "Removing Old Customers Information ...";
                // Accounts are deleted before Ledgers because the subquery finds their rows
                // through ledger ids still present in LEDGERS. The supplier block below keeps the
                // same order.
                Database.NonQuery("DELETE FROM Accounts WHERE LedgerId IN (SELECT ID FROM LEDGERS WHERE GroupId=11)");
                Database.NonQuery("DELETE FROM Ledgers WHERE GroupId=11");
            }

            if (!si)
            {
                tbProcess.Text = "Removing Old Suppliers Information ...";
                Database.NonQuery("DELETE FROM Accounts WHERE LedgerId IN (SELECT ID FROM LEDGERS WHERE GroupId=4)");
                Database.NonQuery("DELETE FROM Ledgers WHERE GroupId=4");
            }

            // Only the live database gets the new fiscal start; the backup keeps the old one.
            profile.Fiscal = nextFiscal;
            Database.Update(profile);

            var text = CompanyExtensions.ReadCompanies();
            var companies = CompanyExtensions.ConvertToCompanies(text);
            // Without a companies.dat there is no entry for the old year, so one is seeded with Id
            // 1 that points at the backup copy.
            if (text == "")
            {
                companies = new List<Company>()
                {
                    new Company(){Id = 1, Fiscal = oldFiscalString, Name = profile.Name, Filename = System.IO.Path.Combine(oldDBFolder, file)}
                };
            }
            // Ids follow the list count. After seeding one entry, the new year gets Id 2, and it
            // keeps the live filename.
            companies.Add(new Company() { Id = companies.Count() + 1, Fiscal = nextFiscalString, Name = profile.Name, Filename = Database.Filename });
            if (oldDBFolder != nextFiscalString)
            {
                // The old year's entry, which still names the live file, is pointed at its copy.
                var c = companies.Find(a => a.Fiscal == oldFiscalString);
                if (c != null)
                {
                    if (!c.Filename.Contains(oldDBFolder))
                        c.Filename = System.IO.Path.Combine(oldDBFolder, file);
                }
            }
            companies.ConvertToJson().WriteCompanies();
            tbProcess.Text = "Company split completed successfully.";

            MsgBox.Information("Please restart the Software. It will close now.", "Split Company");
            Application.Current.Shutdown();
        }
    }
}

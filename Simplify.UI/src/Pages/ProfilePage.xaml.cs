/*
 * Edits the company profile record. The constructor fills the state list and sets a default
 * financial-year date. Loaded then reads the Profile table and binds its first row. Save replaces
 * the table's contents with that bound object, and the bank details button opens a separate page.
 */
using Simplify.Core.DataHelpers;
using Simplify.Core.Models;
using Simplify.UI.Helpers;
using Simplify.UI.Pages;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Simplify.UI.Pages
{
    /// <summary>
    /// Interaction logic for ProfilePage.xaml
    /// </summary>
    public partial class ProfilePage : Page
    {
        /// <summary>
        /// First row of the Profile table, or null if the table is empty.
        /// </summary>
        private Profile currentProfile;

        public ProfilePage()
        {
            InitializeComponent();
            InitSetting();
            this.btnSave.Click += BtnSave_Click;
            this.btnClose.Click += BtnClose_Click;
            btnBankDetails.Click += (s, e) =>
            {
                NavigationService.Navigate(new BankAccountsPage(0));
            };
            this.Loaded += ProfilePage_Loaded;
        }

        private void ProfilePage_Loaded(object sender, RoutedEventArgs e)
        {
            ObservableCollection<Profile> result = new ObservableCollection<Profile>();
            // All rows are read, but only the first one is used.
            foreach (IDataRecord db in Database.Query("SELECT * FROM Profile").ToList())
            {
                result.Add(Profile.GetData(db));
            }
            currentProfile = result.FirstOrDefault();
            this.DataContext = this.currentProfile;
            dpFinancialYear.Focus();
        }

        private void InitSetting()
        {
            IEnumerable<IDataRecord> result = Database.Query("SELECT Id, Name FROM States ORDER BY Name");
            cboxState.ItemsSource = result;
            cboxState.DisplayMemberPath = "Name";
            cboxState.SelectedValuePath = "Id";
            // Placeholder text shown until a state is chosen or bound.
            cboxState.Text = "(Choose State)";
            dpFinancialYear.SelectedDate = Convert.ToDateTime("2017-04-01 00:00:00");
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Helper.GoBackOrClose(this, true);
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the table first keeps Profile to a single row; the insert then writes the
            // edited object.
            Database.DeleteAll(new Profile());

            int result = Database.Insert(currentProfile);
            // On a zero result no message is shown and the page stays open.
            if (result != 0)
            {
                MsgBox.Information("Company Profile saved.", "Save");
                NavigationService.Navigate(null);
            }
        }
    }
}

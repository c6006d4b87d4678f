/*
 * Lists the saved company entries so the user can pick which database file to open. Return or a
 * double-click opens the chosen file in MainWindow and closes this picker, while Escape ends the
 * whole application.
 */
using Simplify.UI;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Simplify.Core.DataHelpers;

namespace Simplify.UI
{
    /// <summary>
    /// Interaction logic for CompanyWindow.xaml
    /// </summary>
    public partial class CompanyWindow : Window
    {
        public CompanyWindow()
        {
            InitializeComponent();

            var companies = CompanyExtensions.ReadCompanies().ConvertToCompanies();
            // List.Reverse works in place, so the entry appended last to companies.dat is shown
            // first and is the one preselected below.
            companies.Reverse();
            lvCompanies.DataContext = companies;
            lvCompanies.SelectedIndex = 0;
            lvCompanies.Focus();
        }

        private void lvCompanies_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ProcessCompanySelection();
        }

        private void lvCompanies_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                ProcessCompanySelection();
            if (e.Key == Key.Escape)
                Application.Current.Shutdown();
        }

        private void ProcessCompanySelection()
        {
            var item = (Company)lvCompanies.SelectedItem;
            if (item != null)
            {
                // The static filename is switched before MainWindow is constructed. With nothing
                // selected, the picker simply stays open.
                Database.Filename = item.Filename;
                MainWindow window = new MainWindow();
                window.Show();
                this.Close();
            }
        }
    }
}

/*
 * Collects a date range, a report type and an optional filter, builds a report file from them and
 * shows it in the main window's frame. The constructor wires every handler: Loaded fills cboxTypes
 * according to words found in the page title, sets default dates and caps the upto date at the
 * fiscal year's end. Choosing type 55, 66 or 77 fills cboxFilter through one of the three Load
 * methods and shows the filter panel. Prepare checks the dates, stores the range in App, hands the
 * work to LedgerReport or ReportHelpers, then opens a PrintPage and shows any pending message
 * once.
 */
using Microsoft.Win32;
using Simplify.Core.Helpers;
using Simplify.Core.Models;
using Simplify.Reports;
using Simplify.UI.Helpers;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Simplify.UI.Pages
{
    public partial class ReportDialogPage : Page
    {
        /// <summary>
        /// Cast to MainWindow when a report is prepared, so a Window of any other type makes
        /// Prepare throw InvalidCastException.
        /// </summary>
        Window mainWindow;
        /// <summary>
        /// Set only by the GSTR-1 branch of Loaded and cleared once shown, so an empty string means
        /// nothing to show.
        /// </summary>
        string message = "";

        public ReportDialogPage(Window win, string title)
        {
            mainWindow = win;

            InitializeComponent();
            // The title is matched case-insensitively with ToLower().Contains, so titles are
            // tested against lowercase text, and the first matching branch in each chain wins.
            Loaded += (s, e) =>
            {
                Title = title;
                dpDateFrom.SelectedDate = App.profile.Fiscal;
                // Tomorrow at midnight minus one second gives today at 23:59:59, so the default
                // range ends with today.
                dpDateUpto.SelectedDate = DateTime.Today.AddDays(1).AddSeconds(-1);
                cboxTypes.IsEditable = false;
                cboxTypes.DisplayMemberPath = "Text";
                cboxTypes.SelectedValuePath = "Value";
                IOrderedEnumerable<Ledgers> ledgers;
                // Ledger titles bind the ledgers whose Status is 1, sorted by name, and make the
                // box editable so a ledger can be typed; these items are Ledgers objects, not
                // ComboItem.
                if (title.ToLower().Contains("ledger"))
                {
                    cboxTypes.ItemsSource = null;
                    cboxTypes.IsEditable = true;
                    ledgers = Ledgers.GetList().Where(a => a.Status == 1).OrderBy(a => a.Name);
                    cboxTypes.Focusable = true;
                    cboxTypes.SetupTransactionsComboBox(ledgers.ToList());
                }
                else
                {
                    // Items.Add appends, so clearing first keeps a repeated Loaded from listing
                    // each report type twice.
                    cboxTypes.Items.Clear();
                }
                if (title.ToLower().Contains("sales"))
                {
                    // The same Value codes repeat across sales, purchases and stock, so a code
                    // only names a report together with the title; 55, 66 and 77 also show the
                    // filter panel.
                    cboxTypes.Items.Add(new ComboItem() { Value = 1, Text = "Product-wise Sales Report" });
                    cboxTypes.Items.Add(new ComboItem() { Value = 55, Text = "Manufacturer-Wise Sales Report" });
                    cboxTypes.Items.Add(new ComboItem() { Value = 66, Text = "Category-wise Sales Report" });
                    cboxTypes.Items.Add(new ComboItem() { Value = 2, Text = "Invoice-wise Sales Report" });
                    cboxTypes.Items.Add(new ComboItem() { Value = 3, Text = "Tax-wise Supplies Report" });
                    cboxTypes.Items.Add(new ComboItem() { Value = 4, Text = "Pending Invoices Report" });
                }
                else if (title.ToLower().Contains("purchases"))
                {
                    cboxTypes.Items.Add(new ComboItem() { Value = 1, Text = "Product-wise Purchases Report" });
                    cboxTypes.Items.Add(new ComboItem() { Value = 55, Text = "Manufacturer-Wise Purchases Report" });
                    cboxTypes.Items.Add(new ComboItem() { Value = 66, Text = "Category-wise Purchases Report" });
                    cboxTypes.Items.Add(new ComboItem() { Value = 2, Text = "Invoice-wise Purchases Report" });
                    cboxTypes.Items.Add(new ComboItem() { Value = 3, Text = "Tax-wise Purchases Report" });
                }
                else if (title.ToLower().Contains("stock report"))
                {
                    cboxTypes.Items.Add(new ComboItem() { Value = 1, Text = "Closing Stock Report" });
                    cboxTypes.Items.Add(new ComboItem() { Value = 55, Text = "Manufacturer-Wise Stock Report" });
                    cboxTypes.Items.Add(new ComboItem() { Value = 66, Text = "Category-wise Stock Report" });
                    cboxTypes.Items.Add(new ComboItem() { Value = 77, Text = "Product History Report" });
                    cboxTypes.Items.Add(new ComboItem() { Value = 2, Text = "Best-to-Bad Stock Report" });
                    cboxTypes.Items.Add(new ComboItem() { Value = 3, Text = "Empty Stock Report" });
                    cboxTypes.Items.Add(new ComboItem() { Value = 4, Text = "Negative Stock Report" });
                    cboxTypes.Items.Add(new ComboItem() { Value = 5, Text = "Positive Stock Report" });
                    cboxTypes.Items.Add(new ComboItem() { Value = 6, Text = "Expiring / Expired Stock Report" });
                }
                else if (title.ToLower().Contains("day book"))
                {
                    // Both dates start on today at midnight; EndOfDate in Prepare is what
                    // stretches the upto date through the day.
                    dpDateFrom.SelectedDate = DateTime.Today;
                    dpDateUpto.SelectedDate = DateTime.Today;
                    cboxTypes.Items.Add(new ComboItem() { Value = 1, Text = "Day Book Report" });
                }
                else if (title.ToLower().Contains("trial balance"))
                {
                    dpDateUpto.SelectedDate = DateTime.Today;
                    cboxTypes.Items.Add(new ComboItem() { Value = 1, Text = "Trial Balance" });
                }
                else if (title.ToLower().Contains("profit & loss a/c."))
                {
                    dpDateUpto.SelectedDate = DateTime.Today;
                    cboxTypes.Items.Add(new ComboItem() { Value = 1, Text = "Profit & Loss A/c." });
                }
                else if (title.ToLower().Contains("balance sheet"))
                {
                    dpDateUpto.SelectedDate = DateTime.Today;
                    cboxTypes.Items.Add(new ComboItem() { Value = 1, Text = "Balance Sheet" });
                }
                else if (title.ToLower().Contains("gstr-1"))
                {
                    message = "GSTR-1 related files have been generated on your computer desktop under 'GST Files' folder. Please check and continue with further process.";
                    int year = DateTime.Now.Year;
                    int month = DateTime.Now.Month;
                    // A date string is built for day 1 of the current month; adding a month and
                    // taking away one second gives the last second of that month.
                    dpDateFrom.SelectedDate = Convert.ToDateTime(year + "-" + month + "-1 00:00:00");
                    dpDateUpto.SelectedDate = Convert.ToDateTime(year + "-" + month + "-1 00:00:00").AddMonths(1).AddSeconds(-1);
                    cboxTypes.Items.Add(new ComboItem() { Value = 1, Text = "GSTR-1 Report" });
                }

                // Selecting the first entry raises SelectionChanged, so the filter panel matches
                // the default report type.
                if (cboxTypes.Items.Count > 0) cboxTypes.SelectedIndex = 0;

                // The fiscal start plus one year minus one day is the last day of that fiscal
                // year; an upto date past it is pulled back to it.
                DateTime sDate = App.profile.Fiscal.AddYears(1).AddDays(-1);

                if (dpDateUpto.SelectedDate > sDate)
                    dpDateUpto.SelectedDate = sDate;
            };

            btnPrepare.Click += (s, e) =>
            {
                // A DatePicker can be cleared by the user, so both values are checked before
                // .Value is read.
                if (dpDateFrom.SelectedDate == null || dpDateUpto.SelectedDate == null)
                {
                    MsgBox.Warning("Choose both the From and the Upto Date. Please check and try again!", "Invalid Date Range");
                    return;
                }
                DateTime sDate = dpDateFrom.SelectedDate.Value;
                DateTime eDate = dpDateUpto.SelectedDate.Value;

                if (eDate < sDate)
                {
                    MsgBox.Warning("Upto Date can't be less than the From Date. Please check and try again!", "Invalid Date Range");
                    return;
                }

                // p stays empty when no filter is chosen, and that empty string is passed on as
                // the filter.
                string p = "";
                if (cboxFilter.SelectedValue != null) p = cboxFilter.SelectedValue.ToString();
                // The adjusted upto date is the one saved to App and passed to the report, so both
                // always see the same range.
                eDate = eDate.EndOfDate();
                App.globalFrom = sDate;
                App.globalUpto = eDate;

                string file = "";
                if (title.ToLower().Contains("ledger"))
                {
                    var led = (Ledgers)cboxTypes.SelectedItem;
                    // In the editable ledger box, typed text that matches no ledger leaves
                    // SelectedItem null, and Prepare then does nothing and shows no message.
                    if (led == null) return;
                    file = LedgerReport.Prepare(led.Id, sDate, eDate);
                }
                else
                {
                    var rpt = (ComboItem)cboxTypes.SelectedItem;
                    if (rpt == null) return;
                    if (cboxFilter.SelectedItem != null) p = cboxFilter.SelectedValue.ToString();
                    // The title is passed along with the Value because the numeric code alone is
                    // ambiguous across report groups.
                    file = ReportHelpers.PrepareReports(title, rpt.Value, sDate, eDate, p);
                }

                // The report replaces whatever the main window's frame was showing.
                var win = (MainWindow)this.mainWindow;
                win.pagesFrame.Content = new PrintPage(file, title);

                // Shown once, after the first report the page prepares; it is cleared so later
                // reports on the same page don't repeat it.
                if (message != "")
                {
                    MsgBox.Information(message, "Information");
                    message = "";
                }
            };

            btnCancel.Click += (s, e) => Helper.GoBackOrClose(this);

            cboxTypes.SelectionChanged += (s, e) =>
            {
                // Hidden first, so every type other than 55, 66 and 77, and an empty selection,
                // leaves the panel hidden.
                spFilter.Visibility = Visibility.Hidden;
                if (cboxTypes.SelectedItem == null) return;
                // Ledger items are not ComboItem, so the cast below would throw on them.
                if (cboxTypes.SelectedItem.GetType() == typeof(Ledgers)) return;
                var rpt = (ComboItem)cboxTypes.SelectedItem;
                if (rpt == null) return;
                switch (rpt.Value)
                {
                    case 55:
                        LoadManufacturers();
                        spFilter.Visibility = Visibility.Visible;
                        break;
                    case 66:
                        LoadCategories();
                        spFilter.Visibility = Visibility.Visible;
                        break;
                    case 77:
                        LoadProducts();
                        spFilter.Visibility = Visibility.Visible;
                        break;
                }
            };

            cboxTypes.Focus();
        }

        /// <summary>
        /// The three Load methods list each distinct value of one product property, sorted; every
        /// entry has Value 0, so the text is all that tells entries apart.
        /// </summary>
        void LoadManufacturers()
        {
            // GroupBy then First keeps one product per manufacturer, which gives a distinct list
            // of names.
            var xl = App.products.GroupBy(a => a.Manufacturer).Select(a => a.First()).OrderBy(a => a.Manufacturer)
                .Select(a => new ComboItem { Text = a.Manufacturer, Value = 0 });
            cboxFilter.SetupComboBoxFilters(xl.ToList());
        }

        void LoadCategories()
        {
            var xl = App.products.GroupBy(a => a.Category).Select(a => a.First()).OrderBy(a => a.Category)
                .Select(a => new ComboItem { Text = a.Category, Value = 0 });
            cboxFilter.SetupComboBoxFilters(xl.ToList());
        }

        void LoadProducts()
        {
            // Products are grouped by ProductWithBatchNo, so the same product with different
            // batches gives separate entries.
            var xl = App.products.GroupBy(a => a.ProductWithBatchNo).Select(a => a.First()).OrderBy(a => a.ProductWithBatchNo)
                .Select(a => new ComboItem { Text = a.ProductWithBatchNo, Value = 0 });
            cboxFilter.SetupComboBoxFilters(xl.ToList());
        }
    }
}

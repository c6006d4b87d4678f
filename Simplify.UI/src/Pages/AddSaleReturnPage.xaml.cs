/*
 * Lets the user enter a new sales return and save it as an invoice with its goods or services. The
 * constructor wires the buttons, tab and item-list handlers. On Loaded, the combo boxes are filled
 * and a fresh SalesReturn is bound both as the DataContext and as the list's item source. Items
 * are added or edited in a modal dialog that is given that same invoice object, and Delete removes
 * the selected ones. Saving validates the form, builds a copy with totals summed from the items,
 * inserts the header to get its id, links and bulk-inserts the items, posts the transactions,
 * offers to print, then resets the page for the next entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;

namespace Simplify.UI.Pages
{
    /// <summary>
    /// Interaction logic for AddSaleReturnPage.xaml
    /// </summary>
    public partial class AddSaleReturnPage : Page
    {
        /// <summary>
        /// The working invoice. ResetBindings replaces it with a new instance after every
        /// successful save, so anything still holding the old reference keeps the saved invoice.
        /// </summary>
        public Core.Models.SalesReturn salesReturn;
        public AddSaleReturnPage()
        {
            InitializeComponent();
            btnAdd.Click += (s, e) => { UpdateDetails(); };
            // The last argument is true only when at least one item has been added to the list.
            btnCancel.Click += (s, e) => { Helpers.Helper.GoBackOrClose(this, false, (lboxItems.Items.Count > 0)); };
            btnAddItems.Click += (s, e) => { ShowGoodServicePage(); };
            tabDetails.SelectionChanged += (s, e) => 
            {
                // Tab 0 holds the item list; any other tab sends focus to the reverse-charge
                // combo.
                if (tabDetails.SelectedIndex == 0) lboxItems.Focus(); else cboxReverseCharge.Focus();
            };
            lboxItems.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Return) LoadItem();
                else if (e.Key == Key.Delete) DeleteSelectedItems();
            };
            lboxItems.MouseDoubleClick += (s, e) => { LoadItem(); };
            // The combos are filled first so that the new invoice's bound values can match their
            // items.
            Loaded += (s, e) => {InitBindings(); ResetBindings(); };
            Helpers.Extensions.SetupAccountsComboBox(cboxBilledTo);
        }

        void UpdateDetails()
        {
            if(!Helpers.FormsValidatation.ValidateForm(this)) return;
            // Form validation runs before this check, so an empty invoice is reported only once
            // every field passes.
            if (salesReturn.Item.Count == 0)
            {
                Helpers.MsgBox.Warning("Can't save an empty Invoice. Please add some Goods or Services to continue.", "No Items");
                return;
            }
            // The series is read again at save time, and NewInvoiceNumber uses it below, so the
            // stored number can differ from the one shown in the title.
            salesReturn.Series = Helpers.Helper.Series();
            // A separate object is saved, and its header amounts are recomputed from the items.
            // For example, items of 2 × 50 and 1 × 30 give BasicAmount 130, while Discount and
            // each tax are plain sums of the per-item amounts.
            Core.Models.SalesReturn newSalesReturn = new Core.Models.SalesReturn()
            {
                Id = salesReturn.Id,
                PaymentMode = salesReturn.PaymentMode,
                InvoiceDate = salesReturn.InvoiceDate,
                InvoiceNo = salesReturn.NewInvoiceNumber(salesReturn.Series),
                AdvanceReceiptNo = salesReturn.AdvanceReceiptNo,
                BillId = (int)cboxBilledTo.SelectedValue,
                ERNo = salesReturn.ERNo,
                HandlingCharge = salesReturn.HandlingCharge,
                InsuranceCharge = salesReturn.InsuranceCharge,
                InterstateSale = salesReturn.InterstateSale,
                Item = salesReturn.Item,
                BasicAmount = salesReturn.Item.Sum(a => a.Quantity * a.Rate),
                Discount = salesReturn.Item.Sum(a => a.Discount),
                CGST = salesReturn.Item.Sum(a => a.CGSTAmount),
                SGST = salesReturn.Item.Sum(a => a.SGSTAmount),
                IGST = salesReturn.Item.Sum(a => a.IGSTAmount),
                Cess = salesReturn.Item.Sum(a => a.CessAmount),
                OtherCharge = salesReturn.OtherCharge,
                OriginalInvNo = salesReturn.OriginalInvNo,
                ReverseCess = salesReturn.ReverseCess,
                ReverseCGST = salesReturn.ReverseCGST,
                ReverseCharge = salesReturn.ReverseCharge,
                ReverseIGST = salesReturn.ReverseIGST,
                ReverseSGST = salesReturn.ReverseSGST,
                Rounding = salesReturn.Rounding,
                Series = salesReturn.Series,
                OriginalInvDate = salesReturn.OriginalInvDate,
                TransportMode = salesReturn.TransportMode,
                UserId = salesReturn.UserId,
                VehicleNo = salesReturn.VehicleNo,
                PayByDate = salesReturn.PayByDate,
                Status = 1
            };
            // With returnIdentity the new row's id comes back; a value of 0 or less is treated as
            // failure and no items are written.
            int id = Core.DataHelpers.Database.Insert(newSalesReturn, returnIdentity: true);
            if (id > 0)
            {
                // Every item must carry the header id before the bulk insert so the detail rows
                // link to this invoice.
                foreach (var item in salesReturn.Item) item.SalesReturnId = id;
                if (Core.DataHelpers.Database.BulkInsert(salesReturn.Item.ToList(), true) > 0)
                {
                    // The id is copied onto the saved object only after the items succeed, so
                    // posting and printing both use the real row id.
                    newSalesReturn.Id = id;
                    Core.Models.Transactions.PostSalesReturn(newSalesReturn, forEditing: false);
                    Helpers.MsgBox.Information("Sales Return Invoice added successfully.", "Add");
                    if (Helpers.MsgBox.Question("Do you want to Print this Sales Return?", "Print Sales Return"))
                    {
                        var html = Simplify.Reports.PrintInvoices.SelectedSalesReturnInvoice(newSalesReturn.Id);
                        NavigationService.Navigate(new PrintPage(html, "Print"));
                    }
                    // Starts a new blank invoice and recomputes the title number for the next
                    // entry.
                    ResetBindings();
                }
                else
                    Helpers.MsgBox.Error("The Goods or Services of this Invoice could not be saved. Please try again!", "Add");
            }
            else
                Helpers.MsgBox.Error("This Invoice could not be saved. Please try again!", "Add");
        }

        /// <summary>
        /// Item is null when adding. The dialog gets the invoice itself, the item to edit and a
        /// blank details object, and the Items tab is selected first so the list is visible when
        /// the dialog closes.
        /// </summary>
        void ShowGoodServicePage(Core.Models.SaleReturnDetails item = null)
        {
            tabDetails.SelectedIndex = 0;
            var window = new DialogHostWindow(new ProductDialogPage(salesReturn, item, new Core.Models.SaleReturnDetails()));
            window.ShowDialog();
            lboxItems.Focus();
        }

        void ResetBindings()
        {
            // Defaults to 1 when there are no invoices or the read fails. Otherwise it is the
            // highest InvoiceNo plus 1; for example, existing numbers 3 and 7 give "New Sales
            // Return #8".
            int i = 1;
            try
            {
                var salesReturns = Core.DataHelpers.Database.GetList<Core.Models.SalesReturn>();
                if (salesReturns.Any()) i = salesReturns.Max(a => a.InvoiceNo) + 1;
            }
            catch (Exception e){ }
            Title = "New Sales Return #" + i;
            // All three dates start at the current time, and the series comes from the same helper
            // that is used at save time.
            salesReturn = new Core.Models.SalesReturn() { Series = Helpers.Helper.Series(), InvoiceDate = DateTime.Now, OriginalInvDate = DateTime.Now, PayByDate = DateTime.Now };
            DataContext = salesReturn;
            // The list shows the invoice's own Item collection, so adding to or removing from that
            // collection changes what is saved.
            lboxItems.ItemsSource = salesReturn.Item; 
            tabDetails.SelectedIndex = 0;
            cboxPaymentMode.Focus();
        }

        void InitBindings()
        {
            cboxPaymentMode.Items.Add(new Core.Models.ComboItem { Value = 0, Text = "Cash" });
            cboxPaymentMode.Items.Add(new Core.Models.ComboItem { Value = 1, Text = "Credit" });
            cboxPaymentMode.Items.Add(new Core.Models.ComboItem { Value = 2, Text = "Bank" });
            cboxPaymentMode.DisplayMemberPath = "Text";
            cboxPaymentMode.SelectedValuePath = "Value";

            cboxInterstate.Items.Add(new Core.Models.ComboItem { Value = 0, Text = "No" });
            cboxInterstate.Items.Add(new Core.Models.ComboItem { Value = 1, Text = "Yes" });
            cboxInterstate.DisplayMemberPath = "Text";
            cboxInterstate.SelectedValuePath = "Value";

            cboxReverseCharge.Items.Add(new Core.Models.ComboItem { Value = 0, Text = "No" });
            cboxReverseCharge.Items.Add(new Core.Models.ComboItem { Value = 1, Text = "Yes" });
            cboxReverseCharge.DisplayMemberPath = "Text";
            cboxReverseCharge.SelectedValuePath = "Value";
            
            // Only accounts with Status 1 are offered, sorted by name; the selected Id becomes
            // BillId on save.
            cboxBilledTo.ItemsSource = App.accounts.Where(a => a.Status == 1).OrderBy(a => a.Name);
            cboxBilledTo.DisplayMemberPath = "Name";
            cboxBilledTo.SelectedValuePath = "Id";

            cboxPaymentMode.Focus();
        }

        void DeleteSelectedItems()
        {
            if (!Helpers.MsgBox.Question("Do you want to delete all selected items in the list?", "Delete")) return;
            var items = lboxItems.SelectedItems;
            // The loop runs over a ToList copy so that items can be removed from the real
            // collection while it walks.
            foreach (var item in salesReturn.Item.ToList())
            {
                if (items.Contains(item))
                {
                    salesReturn.Item.Remove(item);
                }
            }
            // Clearing and then reassigning both bindings forces the form and the list to refresh
            // after the removals.
            DataContext = null;
            lboxItems.ItemsSource = null;
            DataContext = salesReturn;
            lboxItems.ItemsSource = salesReturn.Item;
        }

        /// <summary>
        /// Both Enter and double-click land here; with nothing selected it does nothing.
        /// </summary>
        protected void LoadItem()
        {
            Core.Models.SaleReturnDetails item = (Core.Models.SaleReturnDetails)lboxItems.SelectedItem;
            if (item == null) return;
            ShowGoodServicePage(item);
        }

        /// <summary>
        /// When Shift+5 (the '%' key) is pressed in a tax box, the box's text is read as a
        /// percentage of the total that matches its tooltip, and the box is replaced with the
        /// amount. For example, TotalCGST 200 with text "9" gives 18; a tooltip outside the four
        /// tax names uses 0.
        /// </summary>
        private void ReverseTax(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.D5)
            {
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    var senderTextBox = e.OriginalSource as TextBox;
                    var tooltip = senderTextBox.ToolTip.ToString();
                    var taxableAmount = (tooltip == "CGST") ? salesReturn.TotalCGST : (tooltip == "SGST") ? salesReturn.TotalSGST : (tooltip == "IGST") ? salesReturn.TotalIGST : (tooltip == "Cess") ? salesReturn.TotalCess : 0; decimal.TryParse(senderTextBox.Text.Trim().Replace("%", ""), out decimal percentage);
                    var calculatedTotal = taxableAmount * percentage / 100;
                    senderTextBox.Text = calculatedTotal.ToString();
                }
            }
        }
    }
}

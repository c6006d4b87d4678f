/*
 * Edits an existing sale invoice in a WPF page. The constructor loads the sale's stored detail
 * lines into sale.Item, wires the buttons, keys and tab handlers, and defers combo setup and data
 * binding to the Loaded event. Lines are added or edited through a product dialog that receives
 * the same Sales object, while deleting lines swaps in a new collection. Saving rebuilds a Sales
 * header with totals summed from the lines, updates it, replaces every detail row in the database,
 * and then posts the sale's transactions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Simplify.Core.DataHelpers;
using Simplify.Core.Models;
using Simplify.UI.Helpers;

namespace Simplify.UI.Pages
{
    /// <summary>
    /// Interaction logic for UpdateSalePage.xaml
    /// </summary>
    public partial class UpdateSalePage : Page
    {
        /// <summary>
        /// The invoice being edited. The bindings, the product dialog and the save all use this one
        /// object, so changes made in the dialog show up here.
        /// </summary>
        public Sales sale;

        public UpdateSalePage(Sales thisSale)
        {
            this.InitializeComponent();
            this.sale = thisSale;
            // Rows are appended to the existing sale.Item, so that collection must already exist
            // when the page is built.
            foreach (var record in Database.Query("SELECT * FROM SaleDetails WHERE SalesId=" + sale.Id))
                this.sale.Item.Add(SaleDetails.GetData(record));
            this.btnUpdate.Click += (s, e) => UpdateDetails();
            this.btnCancel.Click += (s, e) => Helper.ConfirmAndClosePage(this);
            this.btnAddItems.Click += (s, e) => ShowGoodServicePage();
            // Tab 0 holds the item list. Any other tab moves focus to the reverse charge combo.
            this.tabDetails.SelectionChanged += (s, e) =>
            {
                if (this.tabDetails.SelectedIndex == 0)
                    this.lboxItems.Focus();
                else
                    this.cboxReverseCharge.Focus();
            };

            // Return opens the selected line for editing. Delete removes the selected lines after
            // a confirmation.
            this.lboxItems.KeyDown += (sender, e) =>
            {
                if (e.Key == Key.Return)
                    this.LoadItem();
                else if (e.Key == Key.Delete)
                    this.DeleteSelectedItems();
            };
            this.lboxItems.MouseDoubleClick += (s, e) => LoadItem();
            // The combo items and value paths are filled before the DataContext is set, so the
            // bound selected values have items to match.
            this.Loaded += (s, e) =>
            {
                InitBindings();
                ResetBindings();
            };
        }

        /// <summary>
        /// Checks run in order: form validation, the user's confirmation, then the empty invoice
        /// check. Any failure returns before anything is written.
        /// </summary>
        private void UpdateDetails()
        {
            if (!FormsValidatation.ValidateForm(this))
                return;
            if (!MsgBox.Question("Do you want to update this Invoice?", "Update"))
                return;
            if (sale.Item.Count == 0)
            {
                MsgBox.Warning("Can't save an empty Invoice. Please add some Goods or Services to continue.", "No Items");
                return;
            }
            // Totals are recomputed from the lines rather than copied. For example, lines of 2 ×
            // 50 and 1 × 30 give a BasicAmount of 130. The BillId and ShippedId casts need a
            // selected account in each combo.
            Sales sales = new Sales
            {
                Id = sale.Id,
                PaymentMode = sale.PaymentMode,
                InvoiceDate = sale.InvoiceDate,
                InvoiceNo = sale.InvoiceNo,
                AdvanceReceiptNo = sale.AdvanceReceiptNo,
                BillId = (int)this.cboxBilledTo.SelectedValue,
                ERNo = sale.ERNo,
                HandlingCharge = sale.HandlingCharge,
                InsuranceCharge = sale.InsuranceCharge,
                InterstateSale = sale.InterstateSale,
                Item = sale.Item,
                BasicAmount = sale.Item.Sum(a => a.Quantity * a.Rate),
                Discount = sale.Item.Sum(a => a.Discount),
                CGST = sale.Item.Sum(a => a.CGSTAmount),
                SGST = sale.Item.Sum(a => a.SGSTAmount),
                IGST = sale.Item.Sum(a => a.IGSTAmount),
                Cess = sale.Item.Sum(a => a.CessAmount),
                OtherCharge = sale.OtherCharge,
                PONo = sale.PONo,
                ReverseCess = sale.ReverseCess,
                ReverseCGST = sale.ReverseCGST,
                ReverseCharge = sale.ReverseCharge,
                ReverseIGST = sale.ReverseIGST,
                ReverseSGST = sale.ReverseSGST,
                Rounding = sale.Rounding,
                Series = sale.Series,
                ShippedId = (int)this.cboxShippedTo.SelectedValue,
                SuppliedOn = sale.SuppliedOn,
                TransportMode = sale.TransportMode,
                UserId = sale.UserId,
                VehicleNo = sale.VehicleNo,
                PayByDate = sale.PayByDate,
                Status = 1
            };
            // If the header update fails, the method returns without a message and the detail rows
            // are left untouched.
            if (Database.Update(sales))
            {
                // All old detail rows are deleted and every current line is reinserted, stamped
                // with this sale's Id. This way edited, added and removed lines are all persisted
                // without comparing against the old rows.
                Database.Query("DELETE FROM SaleDetails WHERE SalesId=" + sale.Id);
                foreach (var item in sale.Item)
                    item.SalesId = sale.Id;
                // Success is reported and the page is left only when at least one line was
                // inserted. Otherwise the user is told and stays on the page to save again.
                if (Database.BulkInsert(sale.Item.ToList(), true) > 0)
                {
                    // Posting uses the rebuilt header, so it sees the recomputed totals.
                    Transactions.PostSales(sales, true);
                    MsgBox.Information("Sale Invoice updated successfully.", "Update");
                    NavigationService.GoBack();
                }
                else
                    MsgBox.Error("The Goods or Services of this Invoice could not be saved. Please try again!", "Update");
            }
        }

        /// <summary>
        /// A null item means a new line is being added. Otherwise the selected line is passed in
        /// for editing. ShowDialog blocks until the dialog closes, and then focus returns to the
        /// list.
        /// </summary>
        private void ShowGoodServicePage(SaleDetails item = null)
        {
            this.tabDetails.SelectedIndex = 0;
            DialogHostWindow popupBox = new DialogHostWindow(new ProductDialogPage(sale, item, new SaleDetails()));
            popupBox.ShowDialog();
            this.lboxItems.Focus();
        }

        /// <summary>
        /// Binds the page fields to the sale and the list box to its current item collection.
        /// </summary>
        private void ResetBindings()
        {
            this.DataContext = sale;
            this.lboxItems.ItemsSource = sale.Item;
            this.cboxPaymentMode.Focus();
        }

        /// <summary>
        /// Payment mode codes are 0 Cash, 1 Credit, 2 Bank. Interstate and reverse charge use 0 No,
        /// 1 Yes. Both account combos list only accounts with Status 1, sorted by name.
        /// </summary>
        private void InitBindings()
        {
            this.cboxPaymentMode.Items.Add(new ComboItem { Value = 0, Text = "Cash" });
            this.cboxPaymentMode.Items.Add(new ComboItem { Value = 1, Text = "Credit" });
            this.cboxPaymentMode.Items.Add(new ComboItem { Value = 2, Text = "Bank" });
            this.cboxPaymentMode.DisplayMemberPath = "Text";
            this.cboxPaymentMode.SelectedValuePath = "Value";

            this.cboxInterstate.Items.Add(new ComboItem { Value = 0, Text = "No" });
            this.cboxInterstate.Items.Add(new ComboItem { Value = 1, Text = "Yes" });
            this.cboxInterstate.DisplayMemberPath = "Text";
            this.cboxInterstate.SelectedValuePath = "Value";

            this.cboxReverseCharge.Items.Add(new ComboItem { Value = 0, Text = "No" });
            this.cboxReverseCharge.Items.Add(new ComboItem { Value = 1, Text = "Yes" });
            this.cboxReverseCharge.DisplayMemberPath = "Text";
            this.cboxReverseCharge.SelectedValuePath = "Value";

            this.cboxBilledTo.ItemsSource = App.accounts.Where(a => a.Status == 1).OrderBy(a => a.Name);
            this.cboxShippedTo.ItemsSource = App.accounts.Where(a => a.Status == 1).OrderBy(a => a.Name);
            this.cboxBilledTo.DisplayMemberPath = "Name";
            this.cboxBilledTo.SelectedValuePath = "Id";
            this.cboxShippedTo.DisplayMemberPath = "Name";
            this.cboxShippedTo.SelectedValuePath = "Id";
            this.cboxPaymentMode.Focus();
        }

        /// <summary>
        /// Removals are made on a copy, so the list box's SelectedItems, which come from sale.Item,
        /// are not changed while being enumerated. Because sale.Item is then replaced by a new
        /// collection, the DataContext and ItemsSource are reassigned to point at it.
        /// </summary>
        private void DeleteSelectedItems()
        {
            if (!MsgBox.Question("Do you want to delete all selected items in the list?", "Delete"))
                return;
            var list = sale.Item.ToList();
            foreach (SaleDetails item in lboxItems.SelectedItems)
            {
                list.Remove(item);
            }
            sale.Item = new System.Collections.ObjectModel.ObservableCollection<SaleDetails>(list);
            this.DataContext = sale;
            this.lboxItems.ItemsSource = sale.Item;
        }

        /// <summary>
        /// Does nothing when no line is selected.
        /// </summary>
        protected void LoadItem()
        {
            SaleDetails item = (SaleDetails)this.lboxItems.SelectedItem;
            if (item == null)
                return;
            ShowGoodServicePage(item);
        }

        /// <summary>
        /// On Shift+5 in a reverse tax box, turns the percentage typed there into an amount. The
        /// box's ToolTip selects which tax total is used, and an unrecognised ToolTip gives 0.
        /// </summary>
        private void ReverseTax(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.D5)
            {
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    TextBox txtRTax = e.OriginalSource as TextBox;
                    var taxType = txtRTax.ToolTip.ToString();
                    decimal totalTax = 0;
                    switch (taxType)
                    {
                        case "CGST":
                            totalTax = sale.TotalCGST;
                            break;
                        case "SGST":
                            totalTax = sale.TotalSGST;
                            break;
                        case "IGST":
                            totalTax = sale.TotalIGST;
                            break;
                        case "Cess":
                            totalTax = sale.TotalCess;
                            break;
                        default:
                            totalTax = 0;
                            break;
                    }
                    // The percent sign is stripped before parsing. Text that fails to parse counts
                    // as 0. For example, a CGST total of 200 and the text "5%" give 200 × 5 / 100
                    // = 10.
                    decimal.TryParse(txtRTax.Text.Trim().Replace("%", ""), out decimal temp);
                    temp = totalTax * temp / 100;
                    // The computed amount replaces the percentage in the box.
                    txtRTax.Text = temp.ToString();
                }
            }
        }
    }
}

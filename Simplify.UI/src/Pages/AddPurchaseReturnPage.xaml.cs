/*
 * Adds a new purchase return and saves it. The constructor wires the buttons and keys, and on
 * Loaded the fixed combo choices are filled before a blank `PurchasesReturn` is bound as both the
 * form's DataContext and the item list's source. Items are added or edited through a modal dialog
 * that receives the same `purchase` object the page shows. Saving copies the header into a new
 * record with totals summed from the items, inserts it, stamps each item with the new key,
 * bulk-inserts the items, posts the transactions and starts a fresh blank return. Pressing Shift+5
 * in a tax box turns a typed percentage into an amount of the matching tax total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Simplify.Core;
using Simplify.Core.DataHelpers;
using Simplify.Core.Models;
using Simplify.Reports;
using Simplify.UI.Helpers;

namespace Simplify.UI.Pages
{
    public partial class AddPurchaseReturnPage : Page
    {
        /// <summary>
        /// The return being entered; ResetBindings replaces it with a new instance after each full
        /// save and rebinds the form and the list to it.
        /// </summary>
        public PurchasesReturn purchase;

        public AddPurchaseReturnPage()
        {
            InitializeComponent();

            btnAdd.Click += (s, e) => { UpdateDetails(); };
            // The last argument is true only while the list holds at least one item.
            btnCancel.Click += (s, e) => { Helper.GoBackOrClose(this, false, lboxItems.Items.Count > 0); };

            btnAddItems.Click += (s, e) => { ShowGoodServicePage(); };
            // Tab 0 holds the item list; any other tab sends focus to the reverse-charge combo.
            tabDetails.SelectionChanged += (s, e) =>
            {
                if (tabDetails.SelectedIndex == 0)
                    lboxItems.Focus();
                else
                    cboxReverseCharge.Focus();
            };
            lboxItems.KeyDown += (s, e) => { if (e.Key == Key.Enter) LoadItem(); else if (e.Key == Key.Delete) DeleteSelectedItems(); };
            lboxItems.MouseDoubleClick += (s, e) => { LoadItem(); };

            // InitBindings runs first, so the combo items exist before ResetBindings binds the
            // blank return to the form.
            Loaded += (s, e) =>
            {
                InitBindings();
                ResetBindings();
            };

            // Populate Data in ComboBoxes
            cboxBilledTo.SetupAccountsComboBox();
        }

        void UpdateDetails()
        {
            // Form validation comes first, then the empty-invoice check, so nothing is written
            // unless both pass.
            if (!this.ValidateForm())
                return;
            if (purchase.Item.Count == 0)
            {
                MsgBox.Warning("Can't save an empty Invoice. Please add some Goods or Services to continue.", "No Items");
                return;
            }

            // The series is refreshed just before numbering, so the invoice number is computed for
            // the current series.
            purchase.Series = Helper.Series();
            // Amounts come from the items, not the form: items of quantity 2 at rate 50 and
            // quantity 1 at rate 100 give BasicAmount 200, and tax and discount totals are plain
            // sums of the item amounts. The new record is always stored with Status 1.
            var p = new PurchasesReturn
            {
                Id = purchase.Id,
                PaymentMode = purchase.PaymentMode,
                InvoiceDate = purchase.InvoiceDate,
                InvoiceNo = purchase.NewInvoiceNumber(purchase.Series),
                AdvanceReceiptNo = purchase.AdvanceReceiptNo,
                BillId = (int)cboxBilledTo.SelectedValue,
                ERNo = purchase.ERNo,
                HandlingCharge = purchase.HandlingCharge,
                InsuranceCharge = purchase.InsuranceCharge,
                InterstateSale = purchase.InterstateSale,
                Item = purchase.Item,
                BasicAmount = purchase.Item.Sum(a => a.Quantity * a.Rate),
                Discount = purchase.Item.Sum(a => a.Discount),
                CGST = purchase.Item.Sum(a => a.CGSTAmount),
                SGST = purchase.Item.Sum(a => a.SGSTAmount),
                IGST = purchase.Item.Sum(a => a.IGSTAmount),
                Cess = purchase.Item.Sum(a => a.CessAmount),
                OtherCharge = purchase.OtherCharge,
                OriginalInvNo = purchase.OriginalInvNo,
                ReverseCess = purchase.ReverseCess,
                ReverseCGST = purchase.ReverseCGST,
                ReverseCharge = purchase.ReverseCharge,
                ReverseIGST = purchase.ReverseIGST,
                ReverseSGST = purchase.ReverseSGST,
                Rounding = purchase.Rounding,
                Series = purchase.Series,
                OriginalInvDate = purchase.OriginalInvDate,
                TransportMode = purchase.TransportMode,
                UserId = purchase.UserId,
                VehicleNo = purchase.VehicleNo,
                PayByDate = purchase.PayByDate,
                Status = 1
            };

            // A key above zero means the header was stored; otherwise no message is shown and the
            // form keeps its data.
            var result = Database.Insert(p, true);
            if (result > 0)
            {
                // Every item must carry the new header key before the bulk insert, or the details
                // would not link to this return.
                foreach (var item in purchase.Item)
                    item.PurchasesReturnId = result;
                if (Database.BulkInsert(purchase.Item.ToList(), true) > 0)
                {
                    // `p.Id` still holds the value copied from `purchase`, so it is replaced with
                    // the generated key before the transactions are posted.
                    p.Id = result;
                    Transactions.PostPurchasesReturn(p, false);

                    MsgBox.Information("Purchase Return Invoice added successfully.", "Add");
                    // The form is cleared only when both inserts succeed; if the items fail, their
                    // entries stay on screen.
                    ResetBindings();
                }
                else
                    MsgBox.Error("The Goods or Services of this Invoice could not be saved. Please try again!", "Add");
            }
        }

        /// <summary>
        /// Called without an item from the Add Items button and with the selected row from
        /// LoadItem; the dialog is modal, so focus returns to the list only after it closes.
        /// </summary>
        void ShowGoodServicePage(PurchaseReturnDetails item = null)
        {
            tabDetails.SelectedIndex = 0;
            var dlg = new DialogHostWindow(new ProductDialogPage(this.purchase, item, new PurchaseReturnDetails()));
            dlg.ShowDialog();
            lboxItems.Focus();
        }

        void ResetBindings()
        {
            // The title number defaults to 1 when no returns exist or the lookup throws; if the
            // highest stored invoice number is 41, the title reads #42.
            int id = 1;
            try
            {
                var l = Database.GetList<PurchasesReturn>();
                if (l.Any())
                    id = l.Max(a => a.InvoiceNo) + 1;
            }
            catch (Exception) { }
            Title = "New Purchases Return #" + id;

            // All three dates start at the current moment, and the series at the current one.
            purchase = new PurchasesReturn()
            {
                Series = Helper.Series(),
                InvoiceDate = DateTime.Now,
                OriginalInvDate = DateTime.Now,
                PayByDate = DateTime.Now
            };
            // Both bindings point at the new instance, so the form and the list show the blank
            // return.
            DataContext = purchase;
            lboxItems.ItemsSource = purchase.Item;

            tabDetails.SelectedIndex = 0;
            cboxPaymentMode.Focus();
        }

        void InitBindings()
        {
            // The integer Value of each entry is what SelectedValuePath passes to the bound
            // property.
            cboxPaymentMode.Items.Add(new ComboItem() { Value = 0, Text = "Cash" });
            cboxPaymentMode.Items.Add(new ComboItem() { Value = 1, Text = "Credit" });
            cboxPaymentMode.Items.Add(new ComboItem() { Value = 2, Text = "Bank" });
            cboxPaymentMode.DisplayMemberPath = "Text";
            cboxPaymentMode.SelectedValuePath = "Value";

            cboxInterstate.Items.Add(new ComboItem() { Value = 0, Text = "No" });
            cboxInterstate.Items.Add(new ComboItem() { Value = 1, Text = "Yes" });
            cboxInterstate.DisplayMemberPath = "Text";
            cboxInterstate.SelectedValuePath = "Value";

            cboxReverseCharge.Items.Add(new ComboItem() { Value = 0, Text = "No" });
            cboxReverseCharge.Items.Add(new ComboItem() { Value = 1, Text = "Yes" });
            cboxReverseCharge.DisplayMemberPath = "Text";
            cboxReverseCharge.SelectedValuePath = "Value";

            // Only accounts with Status 1 appear, sorted by name; SelectedValue is the account Id
            // that UpdateDetails casts to int for BillId.
            cboxBilledTo.ItemsSource = App.accounts.Where(a => a.Status == 1).OrderBy(a => a.Name);
            cboxBilledTo.DisplayMemberPath = "Name";
            cboxBilledTo.SelectedValuePath = "Id";

            cboxPaymentMode.Focus();
        }

        private void DeleteSelectedItems()
        {
            if (!MsgBox.Question("Do you want to delete all selected items in the list?", "Delete"))
                return;

            var items = lboxItems.SelectedItems;
            // Enumerates a copy, because removing from the collection it is iterating would throw.
            foreach (var item in purchase.Item.ToList())
            {
                if (items.Contains(item))
                {
                    purchase.Item.Remove(item);
                }
            }

            // Setting both to null and back forces WPF to rebuild the form and the list from
            // `purchase`.
            this.DataContext = null;
            lboxItems.ItemsSource = null;

            this.DataContext = purchase;
            lboxItems.ItemsSource = purchase.Item;
        }

        protected void LoadItem()
        {
            // SelectedItem is null when no row is chosen, so the dialog opens only for an existing
            // item.
            var item = (PurchaseReturnDetails)lboxItems.SelectedItem;
            if (item == null)
                return;

            ShowGoodServicePage(item);
        }

        // Shift + 5 to calculate reverse taxes!
        private void ReverseTax(object sender, KeyEventArgs e)
        {
            // Only the 5 key on the main row while either Shift key is held triggers the
            // conversion.
            if (e.Key == Key.D5)
                if (Keyboard.IsKeyDown(Key.LeftShift) ||
                            Keyboard.IsKeyDown(Key.RightShift))
                {
                    // The box's tooltip names the tax whose total is used; its text holds the
                    // percentage.
                    TextBox textbox = e.OriginalSource as TextBox;
                    string tax = textbox.ToolTip.ToString();
                    decimal Total;
                    // A tooltip matching no case gives a total of 0, so the result is 0.
                    switch (tax)
                    {
                        case "CGST":
                            Total = purchase.TotalCGST;
                            break;
                        case "SGST":
                            Total = purchase.TotalSGST;
                            break;
                        case "IGST":
                            Total = purchase.TotalIGST;
                            break;
                        case "Cess":
                            Total = purchase.TotalCess;
                            break;
                        default:
                            Total = 0;
                            break;
                    }
                    decimal reverseTax;
                    // The percent sign is stripped; a failed parse leaves 0. With TotalCGST 1800
                    // and text "50%", the result is 1800 × 50 / 100 = 900.
                    decimal.TryParse(textbox.Text.Trim().Replace("%", ""), out reverseTax);
                    reverseTax = (Total * reverseTax) / 100;
                    // The percentage in the box is replaced by the computed amount.
                    textbox.Text = reverseTax.ToString();
                }
        }
    }
}

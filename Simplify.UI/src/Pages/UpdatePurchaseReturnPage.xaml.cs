/*
 * Edits an existing purchase return and saves the changes over the stored invoice. The constructor
 * takes the invoice, loads its detail rows from PurchaseReturnDetails into its Item collection,
 * and wires the buttons, tab and item-list handlers. On Loaded, the combos are filled and that
 * same invoice is bound to the form and the list. Items are added or edited in a modal dialog that
 * is given the invoice, and Delete removes the selected ones. Saving updates the header row,
 * deletes every stored detail row for the invoice, reinserts the current list, posts the
 * transactions in edit mode and navigates back.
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
    /// Interaction logic for UpdatePurchaseReturnPage.xaml
    /// </summary>
    public partial class UpdatePurchaseReturnPage : Page
    {
        /// <summary>
        /// The invoice being edited. Unlike a new-entry page, it is never replaced, so the form and
        /// the list stay bound to this one object.
        /// </summary>
        public Core.Models.PurchasesReturn purchase;
        public UpdatePurchaseReturnPage(Core.Models.PurchasesReturn thisPurchase)
        {
            InitializeComponent();
            // The existing invoice number is shown here and is kept unchanged on save.
            purchase = thisPurchase; Title = "Update Purchases Return #" + purchase.InvoiceNo;
            // Each stored detail row is mapped through GetData and appended, so the list opens
            // with the invoice's current items.
            foreach (System.Data.IDataRecord item in Core.DataHelpers.Database.Query("SELECT * FROM PurchaseReturnDetails WHERE PurchasesReturnId=" + purchase.Id))
            {
                purchase.Item.Add(Core.Models.PurchaseReturnDetails.GetData(item));
            }

            btnUpdate.Click += (s, e) => { UpdateDetails(); };
            btnCancel.Click += (s, e) => { Helpers.Helper.ConfirmAndClosePage(this); };
            btnAddItems.Click += (s, e) => { ShowGoodServicePage(); };
            tabDetails.SelectionChanged += (s, e) =>
            {
                if (tabDetails.SelectedIndex == 0) lboxItems.Focus(); else cboxReverseCharge.Focus();
            };
            lboxItems.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Return) LoadItem();
                else if (e.Key == Key.Delete) DeleteSelectedItems();
            };
            lboxItems.MouseDoubleClick += (s, e) => { LoadItem(); };
            // The combos are filled before binding so that the invoice's stored values match their
            // items.
            Loaded += (s, e) => {InitBindings(); ResetBindings(); };
            Helpers.Extensions.SetupAccountsComboBox(cboxBilledTo);
        }

        void UpdateDetails()
        {
            if (!Helpers.FormsValidatation.ValidateForm(this)) return;
            // The order is validate, then confirm, then check for items, so an empty list is
            // reported only after the user agrees to update.
            if (!Helpers.MsgBox.Question("Do you want to update this Invoice?", "Update")) return;
            if (purchase.Item.Count == 0)
            {
                Helpers.MsgBox.Warning("Can't save an empty Invoice. Please add some Goods or Services to continue.", "No Items");
                return;
            }
            // The header totals are rebuilt from the current items. For example, 4 × 25 plus 2 ×
            // 10 gives BasicAmount 120, and Discount and each tax are per-item sums. Id, InvoiceNo
            // and Series are carried over unchanged.
            Core.Models.PurchasesReturn newPurchase = new Core.Models.PurchasesReturn()
            {
                Id = purchase.Id,
                PaymentMode = purchase.PaymentMode,
                InvoiceDate = purchase.InvoiceDate,
                InvoiceNo = purchase.InvoiceNo,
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
                OriginalInvDate = purchase.OriginalInvDate,
                ReverseCess = purchase.ReverseCess,
                ReverseCGST = purchase.ReverseCGST,
                ReverseCharge = purchase.ReverseCharge,
                ReverseIGST = purchase.ReverseIGST,
                ReverseSGST = purchase.ReverseSGST,
                Rounding = purchase.Rounding,
                Series = purchase.Series,
                TransportMode = purchase.TransportMode,
                UserId = purchase.UserId,
                VehicleNo = purchase.VehicleNo,
                PayByDate = purchase.PayByDate,
                Status = 1
            };
            // Detail rows are touched only after the header update succeeds.
            if (Core.DataHelpers.Database.Update(newPurchase))
            {
                // Replacing all rows makes edits and removals in the list take effect without
                // comparing rows one by one.
                Core.DataHelpers.Database.Query("DELETE FROM PurchaseReturnDetails WHERE PurchasesReturnId="+purchase.Id); // Delete all existing items before updation
                // Items added during this edit have no link yet, so every item is stamped with the
                // invoice id before reinsertion.
                foreach (var item in purchase.Item) item.PurchasesReturnId = purchase.Id;
                if (Core.DataHelpers.Database.BulkInsert(purchase.Item.ToList(), true) > 0)
                {
                    // The true argument posts the transactions in edit mode for the existing
                    // invoice.
                    Core.Models.Transactions.PostPurchasesReturn(newPurchase, true);
                    Helpers.MsgBox.Information("Purchase Return Invoice updated successfully.", "Update");
                    NavigationService.GoBack();
                }
                else
                    Helpers.MsgBox.Error("The Goods or Services of this Invoice could not be saved. Please try again!", "Update");
            }
        }

        /// <summary>
        /// Item is null when adding. The dialog works on the invoice object itself plus a blank
        /// details template, and the Items tab is selected first so the list is visible afterwards.
        /// </summary>
        void ShowGoodServicePage(Core.Models.PurchaseReturnDetails item = null)
        {
            tabDetails.SelectedIndex = 0;
            var window = new DialogHostWindow(new ProductDialogPage(purchase, item, new Core.Models.PurchaseReturnDetails()));
            window.ShowDialog();
            lboxItems.Focus();
        }

        /// <summary>
        /// Only binds the invoice passed in; no new object is created.
        /// </summary>
        void ResetBindings()
        {
            DataContext = purchase;
            lboxItems.ItemsSource = purchase.Item;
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

            // Offers only the active account whose Id equals the invoice's BillId, so the billed
            // party cannot be changed here; if that account is inactive the list is empty.
            cboxBilledTo.ItemsSource = App.accounts.Where(a => a.Status == 1 && a.Id == purchase.BillId).OrderBy(a => a.Name);
            cboxBilledTo.DisplayMemberPath = "Name";
            cboxBilledTo.SelectedValuePath = "Id";

            cboxPaymentMode.Focus();
        }

        void DeleteSelectedItems()
        {
            if (!Helpers.MsgBox.Question("Do you want to delete all selected items in the list?", "Delete")) return;
            var items = lboxItems.SelectedItems;
            // The loop runs over a copy so that removing from Item does not break the enumeration.
            foreach (var item in purchase.Item.ToList())
            {
                if (items.Contains(item))
                {
                    purchase.Item.Remove(item);
                }
            }
            // Rebinding after the removals forces the form and the list to refresh.
            DataContext = null;
            lboxItems.ItemsSource = null;
            DataContext = purchase;
            lboxItems.ItemsSource = purchase.Item;
        }

        /// <summary>
        /// Both Enter and double-click come here; with no selection nothing opens.
        /// </summary>
        protected void LoadItem()
        {
            Core.Models.PurchaseReturnDetails item = (Core.Models.PurchaseReturnDetails)lboxItems.SelectedItem;
            if (item == null) return;
            ShowGoodServicePage(item);
        }

        /// <summary>
        /// On Shift+5 (the '%' key), the box's text is treated as a percentage of the total named
        /// by its tooltip and replaced with the amount. For example, TotalIGST 1000 with "18" gives
        /// 180; an unmatched tooltip gives 0.
        /// </summary>
        private void ReverseTax(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.D5)
            {
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    var senderTextBox = e.OriginalSource as TextBox;
                    var tooltip = senderTextBox.ToolTip.ToString();
                    var taxableAmount = (tooltip == "CGST") ? purchase.TotalCGST : (tooltip == "SGST") ? purchase.TotalSGST : (tooltip == "IGST") ? purchase.TotalIGST : (tooltip == "Cess") ? purchase.TotalCess : 0; decimal.TryParse(senderTextBox.Text.Trim().Replace("%", ""), out decimal percentage);
                    var calculatedTotal = taxableAmount * percentage / 100;
                    senderTextBox.Text = calculatedTotal.ToString();
                }
            }
        }
    }
}

/*
 * Edits an existing purchase invoice and its goods or services lines. The constructor appends the
 * stored PurchaseDetails rows to purchase.Item. That same purchase object is the page's
 * DataContext and is passed to ProductDialogPage for adding or editing lines. Saving recomputes
 * the header totals from the lines and updates the header. It then deletes every stored detail row
 * for the invoice, bulk-inserts the current lines and posts the invoice through
 * Transactions.PostPurchases. Line removals stay in memory until that save.
 */
namespace Simplify.UI.Pages
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Navigation;
    using Simplify.Core.DataHelpers;
    using Simplify.Core.Models;
    using Simplify.UI.Helpers;
    using System.Linq;
    using System.Collections.Generic;

    /// <summary>
    /// Interaction logic for UpdatePurchasePage.xaml
    /// </summary>
    public partial class UpdatePurchasePage : Page
    {
        /// <summary>
        /// Shared with the item dialog and bound to the form; its Item collection holds the lines
        /// that are written on update.
        /// </summary>
        public Purchases purchase;

        public UpdatePurchasePage(Purchases thisPurchase)
        {
            this.InitializeComponent();
            this.purchase = thisPurchase;
            // Detail rows are loaded once here, before Loaded, so Item is already filled when
            // ResetBindings binds the list to it.
            foreach (var prod in Database.Query("SELECT * FROM PurchaseDetails WHERE PurchaseId=" + this.purchase.Id))
            {
                this.purchase.Item.Add(PurchaseDetails.GetData(prod));
            }
            this.btnUpdate.Click += (s, e) => this.UpdateDetails();
            this.btnCancel.Click += (s, e) => Helper.ConfirmAndClosePage(this);
            this.btnAddItems.Click += (s, e) => this.ShowGoodServicePage();
            // Tab 0 holds the item list; any other tab moves focus to the reverse charge box.
            this.tabDetails.SelectionChanged += (s, e) =>
            {
                switch (this.tabDetails.SelectedIndex)
                {
                    case 0:
                        this.lboxItems.Focus();
                        break;
                    default:
                        this.cboxReverseCharge.Focus();
                        break;
                }
            };
            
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
            // InitBindings fills the combo boxes first, then ResetBindings sets the DataContext
            // and the item list.
            this.Loaded += (s, e) => 
            {
                this.InitBindings();
                ResetBindings();
            };
        }

        private void UpdateDetails()
        {
            // The order is form validation, then the user's confirmation, then the empty-invoice
            // check. An invoice with no lines is therefore refused only after the user confirms.
            if (!FormsValidatation.ValidateForm(this)) return;
            if (!MsgBox.Question("Do you want to update this Invoice?", "Update"))
                return;
            if (this.purchase.Item.Count == 0)
            {
                MsgBox.Warning("Can't save an empty Invoice. Please add some Goods or Services to continue.",
                    "No Items");
                return;
            }
            // Header amounts are recomputed from the lines, not taken from the form. For example,
            // lines of 2 × 50 and 1 × 30 give a BasicAmount of 130. Discount, CGST, SGST, IGST and
            // Cess are plain sums of each line's values. BillId is the Id of the account chosen in
            // Billed To, and Status is set to 1 on every save.
            var updated = new Purchases()
            {
                Id = this.purchase.Id,
                PaymentMode = this.purchase.PaymentMode,
                InvoiceDate = this.purchase.InvoiceDate,
                InvoiceNo = this.purchase.InvoiceNo,
                AdvanceReceiptNo = this.purchase.AdvanceReceiptNo,
                BillId = (int)this.cboxBilledTo.SelectedValue,
                ERNo = this.purchase.ERNo,
                HandlingCharge = this.purchase.HandlingCharge,
                InsuranceCharge = this.purchase.InsuranceCharge,
                InterstateSale = this.purchase.InterstateSale,
                Item = this.purchase.Item,
                BasicAmount = this.purchase.Item.Sum(a => a.Quantity * a.Rate),
                Discount = this.purchase.Item.Sum(a => a.Discount),
                CGST = this.purchase.Item.Sum(a => a.CGSTAmount),
                SGST = this.purchase.Item.Sum(a => a.SGSTAmount),
                IGST = this.purchase.Item.Sum(a => a.IGSTAmount),
                Cess = this.purchase.Item.Sum(a => a.CessAmount),
                OtherCharge = this.purchase.OtherCharge,
                SupplierInvNo = this.purchase.SupplierInvNo,
                SupplierInvDate = this.purchase.SupplierInvDate,
                ReverseCess = this.purchase.ReverseCess,
                ReverseCGST = this.purchase.ReverseCGST,
                ReverseCharge = this.purchase.ReverseCharge,
                ReverseIGST = this.purchase.ReverseIGST,
                ReverseSGST = this.purchase.ReverseSGST,
                Rounding = this.purchase.Rounding,
                Series = this.purchase.Series,
                TransportMode = this.purchase.TransportMode,
                UserId = this.purchase.UserId,
                VehicleNo = this.purchase.VehicleNo,
                PayByDate = this.purchase.PayByDate,
                Status = 1
            };
            // Lines are replaced only after the header update succeeds. All stored rows for this
            // invoice are deleted, and every current line is stamped with the invoice Id before
            // insert, so lines added in the dialog get the right PurchaseId.
            if (Database.Update(updated))
            {
                Database.Query("DELETE FROM PurchaseDetails WHERE PurchaseId=" + this.purchase.Id);
                foreach (var item in this.purchase.Item)
                {
                    item.PurchaseId = this.purchase.Id;
                }
                // The success message and navigation back happen only when at least one row is
                // inserted; otherwise the user is told and the page stays open.
                if (Database.BulkInsert(this.purchase.Item.ToList(), true) > 0)
                {
                    // Posting uses the recomputed header and runs after its lines are stored.
                    Transactions.PostPurchases(updated, true);
                    MsgBox.Information("Purchase Invoice updated successfully.", "Update");
                    this.NavigationService.GoBack();
                }
                else
                    MsgBox.Error("The Goods or Services of this Invoice could not be saved. Please try again!", "Update");
            }
        }

        /// <summary>
        /// Switches to the item tab and opens the product dialog modally; item is null when adding
        /// and is the line to edit otherwise. ShowDialog blocks until the dialog closes, then focus
        /// returns to the list.
        /// </summary>
        private void ShowGoodServicePage(PurchaseDetails item = null)
        {
            this.tabDetails.SelectedIndex = 0;
            var window = new DialogHostWindow(new ProductDialogPage(
                this.purchase,
                item,
                new PurchaseDetails()
            ));
            window.ShowDialog();
            this.lboxItems.Focus();
        }

        /// <summary>
        /// Points the form at purchase and the list at its current Item collection.
        /// </summary>
        private void ResetBindings()
        {
            this.DataContext = this.purchase;
            this.lboxItems.ItemsSource = this.purchase.Item;
            this.cboxPaymentMode.Focus();
        }

        /// <summary>
        /// Fixed choices: payment mode 0 Cash, 1 Credit, 2 Bank; interstate and reverse charge 0
        /// No, 1 Yes. Billed To lists only accounts with Status 1, sorted by name. Its selected
        /// value is the account Id that UpdateDetails stores as BillId.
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
            this.cboxBilledTo.DisplayMemberPath = "Name";
            this.cboxBilledTo.SelectedValuePath = "Id";

            this.cboxPaymentMode.Focus();
        }

        /// <summary>
        /// Removes the selected lines from a copy and puts a new collection in Item. ItemsSource is
        /// set again because it still points at the old collection. Nothing is deleted in the
        /// database until the invoice is updated.
        /// </summary>
        private void DeleteSelectedItems()
        {
            if (!MsgBox.Question("Do you want to delete all selected items in the list?", "Delete"))
                return;
            var selectedItems = this.lboxItems.SelectedItems;
            List<PurchaseDetails> products = this.purchase.Item.ToList();
            foreach (var item in selectedItems)
            {
                products.Remove((PurchaseDetails)item);
            }
            this.purchase.Item = new System.Collections.ObjectModel.ObservableCollection<PurchaseDetails>(products);
            this.DataContext = this.purchase;
            this.lboxItems.ItemsSource = this.purchase.Item;
        }

        // Load a transaction item to edit
        protected void LoadItem()
        {
            // Reached by Enter or double-click; without a selection nothing happens, otherwise the
            // line opens in the dialog for editing.
            var selected = this.lboxItems.SelectedItem as PurchaseDetails;
            if (selected == null)
            {
                return;
            }
            this.ShowGoodServicePage(selected);
        }

        /// <summary>
        /// Shift+5 (typing %) in a tax box turns the percentage typed there into an amount of the
        /// invoice total named by the box's tooltip: CGST, SGST, IGST or Cess. Any other tooltip
        /// gives 0. The % sign is stripped, and unparsable text counts as 0. For example, "5" in
        /// the CGST box with a TotalCGST of 200 becomes 10.
        /// </summary>
        private void ReverseTax(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.D5)
            {
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    var txt = e.OriginalSource as TextBox;
                    var tag = txt.ToolTip.ToString();
                    decimal totalTax = 0;
                    switch (tag)
                    {
                        case "CGST":
                            totalTax = this.purchase.TotalCGST;
                            break;
                        case "SGST":
                            totalTax = this.purchase.TotalSGST;
                            break;
                        case "IGST":
                            totalTax = this.purchase.TotalIGST;
                            break;
                        case "Cess":
                            totalTax = this.purchase.TotalCess;
                            break;
                        default:
                            totalTax = 0;
                            break;
                    }
                    decimal val;
                    decimal.TryParse(txt.Text.Trim().Replace("%", ""), out val);
                    val = (totalTax * val) / 100;
                    txt.Text = val.ToString();
                }
            }
        }
    }
}

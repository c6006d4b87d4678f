/*
 * Runs a WPF page for entering a new purchase invoice. The header fields bind through DataContext
 * to the purchase field, and line items are edited in a modal dialog. When the page loads,
 * InitBindings fills the combo boxes and ResetBindings creates the first Purchases object, so
 * purchase stays null until then. Saving validates the form and builds a header whose totals are
 * summed from the items. It inserts the header, stamps each item with the returned id and
 * bulk-inserts the items. It then posts the purchase and resets the form.
 */
using System;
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
    /// Interaction logic for AddPurchasePage.xaml
    /// </summary>
    public partial class AddPurchasePage : Page
    {
        /// <summary>
        /// The invoice being edited and the DataContext of the page. ResetBindings replaces the
        /// whole object, and DeleteSelectedItems replaces only its Item collection.
        /// </summary>
        public Purchases purchase;

        public AddPurchasePage()
        {
            InitializeComponent();
            btnAdd.Click += (s, e) =>
            {
                UpdateDetails();
            };
            btnCancel.Click += (s, e) =>
            {
                // The third argument tells the helper whether any item has been entered.
                Helper.GoBackOrClose(this, false, lboxItems.Items.Count > 0);
            };
            btnAddItems.Click += (s, e) =>
            {
                ShowGoodServicePage();
            };
            // Tab 0 holds the item list. Any other tab moves focus to the reverse-charge box.
            tabDetails.SelectionChanged += (s, e) =>
            {
                int index = tabDetails.SelectedIndex;
                if (index == 0)
                {
                    lboxItems.Focus();
                }
                else
                {
                    cboxReverseCharge.Focus();
                }
            };
            lboxItems.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Return)
                {
                    LoadItem();
                }
                else if (e.Key == Key.Delete)
                {
                    DeleteSelectedItems();
                }
            };
            lboxItems.MouseDoubleClick += (s, e) =>
            {
                LoadItem();
            };
            Loaded += (s, e) =>
            {
                // The combo boxes are filled before a fresh purchase is bound to the page.
                this.InitBindings();
                this.ResetBindings();
            };
        }

        private void UpdateDetails()
        {
            // On a validation failure the method returns with no further message.
            if (!FormsValidatation.ValidateForm(this)) return;
            if (purchase.Item.Count == 0)
            {
                MsgBox.Warning("Can't save an empty Invoice. Please add some Goods or Services to continue.", "No Items");
                return;
            }
            // Series is read again just before it is used to generate the new invoice number.
            purchase.Series = Helper.Series();
            // A separate object is stored, and its totals are derived from the items. For example,
            // items of quantity 2 at rate 50 and quantity 1 at rate 100 give a BasicAmount of 2×50
            // + 1×100 = 200. The tax totals are the sums of each item's amounts, and Status is
            // fixed at 1.
            var newPurchase = new Purchases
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
                SupplierInvNo = purchase.SupplierInvNo,
                ReverseCess = purchase.ReverseCess,
                ReverseCGST = purchase.ReverseCGST,
                ReverseCharge = purchase.ReverseCharge,
                ReverseIGST = purchase.ReverseIGST,
                ReverseSGST = purchase.ReverseSGST,
                Rounding = purchase.Rounding,
                Series = purchase.Series,
                SupplierInvDate = purchase.SupplierInvDate,
                TransportMode = purchase.TransportMode,
                UserId = purchase.UserId,
                VehicleNo = purchase.VehicleNo,
                PayByDate = purchase.PayByDate,
                Status = 1
            };
            // When the returned id is not positive, the method ends with no message and no item
            // rows are written.
            int id = Database.Insert(newPurchase, true);
            if (id > 0)
            {
                // Each item gets the new header id so that its detail row links to this invoice.
                foreach (var x in purchase.Item)
                {
                    x.PurchaseId = id;
                }
                var items = purchase.Item.ToList();
                int i = Database.BulkInsert(items, true);
                // The form resets only when the bulk insert reports rows. Otherwise the user is
                // told and the entered data stays on screen.
                if (i > 0)
                {
                    // The stored id is copied back so that posting refers to the inserted row.
                    newPurchase.Id = id;
                    Transactions.PostPurchases(newPurchase, false);
                    MsgBox.Information("Purchase Invoice added successfully.", "Add");
                    ResetBindings();
                }
                else
                    MsgBox.Error("The Goods or Services of this Invoice could not be saved. Please try again!", "Add");
            }
        }

        /// <summary>
        /// A null item means a new line is being added, and a selected item is opened for editing.
        /// Tab 0 is selected first so that the list is visible when the modal dialog closes.
        /// </summary>
        private void ShowGoodServicePage(PurchaseDetails item = null)
        {
            tabDetails.SelectedIndex = 0;
            var page = new ProductDialogPage(purchase, item, new PurchaseDetails());
            var window = new DialogHostWindow(page);
            window.ShowDialog();
            lboxItems.Focus();
        }

        /// <summary>
        /// Dates default to now. Rebinding ItemsSource points the list at the Item collection of
        /// the new object.
        /// </summary>
        private void ResetBindings()
        {
            purchase = new Purchases
            {
                Series = Helper.Series(),
                InvoiceDate = DateTime.Now,
                SupplierInvDate = DateTime.Now,
                PayByDate = DateTime.Now,
            };
            DataContext = purchase;
            lboxItems.ItemsSource = purchase.Item;
            tabDetails.SelectedIndex = 0;
            cboxPaymentMode.Focus();
        }

        /// <summary>
        /// Payment mode values are 0 Cash, 1 Credit and 2 Bank. The Interstate and Reverse Charge
        /// combos use 0 No and 1 Yes. Billed To lists only accounts with Status 1, sorted by name,
        /// and its selected value is the account Id that UpdateDetails casts to int.
        /// </summary>
        private void InitBindings()
        {
            cboxPaymentMode.Items.Add(new ComboItem { Value = 0, Text = "Cash" });
            cboxPaymentMode.Items.Add(new ComboItem { Value = 1, Text = "Credit" });
            cboxPaymentMode.Items.Add(new ComboItem { Value = 2, Text = "Bank" });
            cboxPaymentMode.DisplayMemberPath = "Text";
            cboxPaymentMode.SelectedValuePath = "Value";
            cboxInterstate.Items.Add(new ComboItem { Value = 0, Text = "No" });
            cboxInterstate.Items.Add(new ComboItem { Value = 1, Text = "Yes" });
            cboxInterstate.DisplayMemberPath = "Text";
            cboxInterstate.SelectedValuePath = "Value";
            cboxReverseCharge.Items.Add(new ComboItem { Value = 0, Text = "No" });
            cboxReverseCharge.Items.Add(new ComboItem { Value = 1, Text = "Yes" });
            cboxReverseCharge.DisplayMemberPath = "Text";
            cboxReverseCharge.SelectedValuePath = "Value";
            cboxBilledTo.ItemsSource = App.accounts.Where(a => a.Status == 1).OrderBy(a => a.Name);
            cboxBilledTo.DisplayMemberPath = "Name";
            cboxBilledTo.SelectedValuePath = "Id";
            cboxPaymentMode.Focus();
        }

        /// <summary>
        /// Items are removed by reference from a copied list. The bound collection is not changed
        /// while SelectedItems is being enumerated. The new collection is then bound again to both
        /// DataContext and the list.
        /// </summary>
        private void DeleteSelectedItems()
        {
            if (!MsgBox.Question("Do you want to delete all selected items in the list?", "Delete")) return;
            var items = lboxItems.SelectedItems;
            var a = purchase.Item.ToList();
            foreach (var x in items)
            {
                a.Remove((PurchaseDetails)x);
            }
            purchase.Item = new System.Collections.ObjectModel.ObservableCollection<PurchaseDetails>(a);
            DataContext = purchase;
            lboxItems.ItemsSource = purchase.Item;
        }

        /// <summary>
        /// Does nothing when no row is selected.
        /// </summary>
        protected void LoadItem()
        {
            var item = (PurchaseDetails)lboxItems.SelectedItem;
            if (item == null) return;
            ShowGoodServicePage(item);
        }

        /// <summary>
        /// Handles Shift+D5, the '%' key on a US layout. The number in the box is taken as a
        /// percentage of the total named by the box's tooltip, and the box text is replaced with
        /// that amount. For example, a TotalCGST of 1800 with the text "50%" gives 1800 × 50 / 100
        /// = 900. An unknown tooltip leaves sum at 0, and text that does not parse leaves i at 0,
        /// so either case writes 0.
        /// </summary>
        private void ReverseTax(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.D5)
            {
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    var tbox = e.OriginalSource as TextBox;
                    var t = tbox.ToolTip.ToString();
                    decimal sum = 0;
                    switch (t)
                    {
                        case "CGST": sum = purchase.TotalCGST; break;
                        case "SGST": sum = purchase.TotalSGST; break;
                        case "IGST": sum = purchase.TotalIGST; break;
                        case "Cess": sum = purchase.TotalCess; break;
                    }
                    decimal i;
                    decimal.TryParse(tbox.Text.Trim().Replace("%", ""), out i);
                    i = sum * i / 100;
                    tbox.Text = i.ToString();
                }
            }
        }
    }
}

/*
 * Edits an existing sales return in place. The constructor loads the return's detail rows into its
 * Item collection. On load, the page fills the choice boxes and binds the form to that same
 * salesReturn object, so edits in the form and in the item dialog change it directly. Update
 * copies the header into a new SalesReturn whose amounts are summed from the items, saves it,
 * replaces all stored detail rows with the current items and reposts the ledger entries. Shift+5
 * in a tax box turns a typed percentage into an amount.
 */
using Simplify.Core.DataHelpers;
using Simplify.Core.Models;
using Simplify.UI.Helpers;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Simplify.UI.Pages
{
    /// <summary>
    /// Interaction logic for UpdateSaleReturnPage.xaml
    /// </summary>
    public partial class UpdateSaleReturnPage
    {
        public SalesReturn salesReturn;
        public UpdateSaleReturnPage(SalesReturn thisSalesReturn)
        {
            InitializeComponent();
            salesReturn = thisSalesReturn;
            Title = $"Update Sales Return #{salesReturn.InvoiceNo}";
            // Detail rows are appended to the Item collection of the object passed in, so the
            // caller's SalesReturn changes as well.
            foreach (IDataRecord dr in Database.Query("SELECT * FROM SaleReturnDetails WHERE SalesReturnId=" + salesReturn.Id))
                salesReturn.Item.Add(SaleReturnDetails.GetData(dr));

            btnUpdate.Click += (s, e) => UpdateDetails();
            btnCancel.Click += (s, e) => Helper.ConfirmAndClosePage(this);
            btnAddItems.Click += (s, e) => ShowGoodServicePage();
            // Tab 0 holds the item list; any other tab moves focus to the reverse charge box.
            tabDetails.SelectionChanged += (s, e) => { if (tabDetails.SelectedIndex == 0) lboxItems.Focus(); else cboxReverseCharge.Focus(); };
            lboxItems.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Return) LoadItem();
                else if (e.Key == Key.Delete) DeleteSelectedItems();
            };
            lboxItems.MouseDoubleClick += (s, e) => LoadItem();
            Loaded += (s, e) =>
            {
                InitBindings();
                ResetBindings();
            };
            // InitBindings, which runs later on Loaded, assigns this box its own ItemsSource and
            // member paths.
            Extensions.SetupAccountsComboBox(cboxBilledTo);
        }

        private void UpdateDetails()
        {
            if (!FormsValidatation.ValidateForm(this)) return;
            if (!MsgBox.Question("Do you want to update this Invoice?", "Update")) return;
            // Checked after the confirmation, so an empty invoice is refused even when the user
            // agreed to update.
            if (salesReturn.Item.Count == 0) { MsgBox.Warning("Can't save an empty Invoice. Please add some Goods or Services to continue.", "No Items"); return; }
            // Header fields are copied unchanged, but the amounts are recomputed from the items.
            // BasicAmount sums quantity times rate, so items of 2 × 50 and 1 × 30 give 130.
            // Discount and each tax are plain sums of the item values, Status is set to 1 and
            // BillId comes from the billed-to box.
            SalesReturn newSalesReturn = new SalesReturn
            {
                Id = salesReturn.Id,
                PaymentMode = salesReturn.PaymentMode,
                InvoiceDate = salesReturn.InvoiceDate,
                InvoiceNo = salesReturn.InvoiceNo,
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
                OriginalInvDate = salesReturn.OriginalInvDate,
                ReverseCess = salesReturn.ReverseCess,
                ReverseCGST = salesReturn.ReverseCGST,
                ReverseCharge = salesReturn.ReverseCharge,
                ReverseIGST = salesReturn.ReverseIGST,
                ReverseSGST = salesReturn.ReverseSGST,
                Rounding = salesReturn.Rounding,
                Series = salesReturn.Series,
                TransportMode = salesReturn.TransportMode,
                UserId = salesReturn.UserId,
                VehicleNo = salesReturn.VehicleNo,
                PayByDate = salesReturn.PayByDate,
                Status = 1
            };
            if (Database.Update(newSalesReturn))
            {
                // Stored details are replaced as a whole: every old row for this return is deleted
                // and every current item is inserted again, so removed items disappear and edited
                // ones are not duplicated.
                Database.Query("DELETE FROM SaleReturnDetails WHERE SalesReturnId=" + salesReturn.Id);
                // Items added through the dialog may not carry this return's Id yet; setting it on
                // every item links the inserted rows to the header.
                foreach (SaleReturnDetails item in salesReturn.Item)
                    item.SalesReturnId = salesReturn.Id;
                if (Database.BulkInsert(salesReturn.Item.ToList(), true) > 0)
                {
                    // Ledger entries are reposted only when the detail insert reports rows
                    // written; otherwise the user is told and stays on the page.
                    Transactions.PostSalesReturn(newSalesReturn, true);
                    MsgBox.Information("Sale Return Invoice updated successfully.", "Update");
                    NavigationService.GoBack();
                }
                else
                    MsgBox.Error("The Goods or Services of this Invoice could not be saved. Please try again!", "Update");
            }
        }

        /// <summary>
        /// A null item opens the dialog to add a new line; otherwise it opens the given line.
        /// ShowDialog blocks until the dialog closes, after which focus returns to the list.
        /// </summary>
        private void ShowGoodServicePage(SaleReturnDetails item = null)
        {
            // Switches to the items tab first so the list is visible when the dialog closes.
            tabDetails.SelectedIndex = 0;
            var window = new DialogHostWindow(new ProductDialogPage(salesReturn, item, new SaleReturnDetails()));
            window.ShowDialog();
            lboxItems.Focus();
        }

        private void ResetBindings()
        {
            // The list is bound to the Item collection itself rather than to a copy.
            DataContext = salesReturn;
            lboxItems.ItemsSource = salesReturn.Item;
            cboxPaymentMode.Focus();
        }

        private void InitBindings()
        {
            // Each box shows Text and yields the numeric Value as its selected value: payment mode
            // 0 is Cash, 1 Credit and 2 Bank, and the yes/no boxes use 0 and 1.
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

            // Offers only the active account whose Id equals the return's current BillId, so the
            // billed party is shown but cannot be switched to another account here.
            cboxBilledTo.ItemsSource = App.accounts.Where(a => a.Status == 1 && a.Id == salesReturn.BillId).OrderBy(a => a.Name);
            cboxBilledTo.DisplayMemberPath = "Name";
            cboxBilledTo.SelectedValuePath = "Id";
            cboxPaymentMode.Focus();
        }

        private void DeleteSelectedItems()
        {
            if (!MsgBox.Question("Do you want to delete all selected items in the list?", "Delete")) return;
            var selectedItems = lboxItems.SelectedItems;
            // Loops over a copy so items can be removed from the collection itself during the
            // loop.
            foreach (var itemToDelete in salesReturn.Item.ToList())
            {
                if (selectedItems.Contains(itemToDelete))
                    salesReturn.Item.Remove(itemToDelete);
            }
            // Clearing and then resetting DataContext and ItemsSource makes the form and the list
            // read salesReturn again after the removals.
            DataContext = null;
            lboxItems.ItemsSource = null;
            DataContext = salesReturn;
            lboxItems.ItemsSource = salesReturn.Item;
        }

        protected void LoadItem()
        {
            var item = (SaleReturnDetails)lboxItems.SelectedItem;
            if (item == null) return;
            ShowGoodServicePage(item);
        }

        /// <summary>
        /// On Shift+5 in a TextBox, the box's ToolTip names the tax. Its text, with any % removed,
        /// is read as a rate and replaced by that rate of the return's matching total: with
        /// TotalCGST 200 and text 9, the box becomes 18. Unparsable text gives a rate of 0 and an
        /// unknown ToolTip gives a total of 0, so either case writes 0.
        /// </summary>
        private void ReverseTax(object sender, KeyEventArgs e)
        {
            // Shift+5 (%) initiates Reverse Tax.
            if (e.Key == Key.D5)
            {
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    var tb = e.OriginalSource as TextBox;
                    var taxType = tb.ToolTip.ToString();
                    decimal val = taxType switch
                    {
                        "CGST" => salesReturn.TotalCGST,
                        "SGST" => salesReturn.TotalSGST,
                        "IGST" => salesReturn.TotalIGST,
                        "Cess" => salesReturn.TotalCess,
                        _ => 0,
                    };
                    decimal.TryParse(tb.Text.Trim().Replace("%", ""), out decimal per);
                    var res = val * per / 100;
                    tb.Text = res.ToString();
                }
            }
        }
    }
}

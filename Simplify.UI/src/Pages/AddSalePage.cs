/*
 * A WPF page for entering one sale invoice: a Sales object is the page's DataContext, and its Item
 * collection feeds lboxItems. Goods or services are added and edited through a modal
 * ProductDialogPage that is handed the same sale. On save, the header is validated and copied into
 * a new Sales with totals summed from the items. That record is inserted first, and its new id is
 * stamped on every item before the items are bulk-inserted and the sale is posted. After a
 * successful save, the page resets to a blank invoice.
 */
using Simplify.Core.DataHelpers;
using Simplify.Core.Models;
using Simplify.UI.Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Simplify.UI.Pages
{
    public class ThisItem : INotifyPropertyChanged
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public decimal Rate { get; set; }

        /// <summary>
        /// A new line starts with a quantity of one, and its serial number and description start as
        /// empty strings rather than null.
        /// </summary>
        public decimal Quantity { get; set; } = 1;

        public string SerialNo { get; set; } = "";

        public string Description { get; set; } = "";
        
        public decimal Discount { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    public partial class AddSalePage : Page
    {
        public Sales sale { get; set; }

        #region Constructor

        public AddSalePage()
        {
            this.InitializeComponent();

            btnAdd.Click += (s, e) => { UpdateDetails(); };

            // The third argument is true only when the list holds at least one item.
            btnCancel.Click += (s, e) => { Helper.GoBackOrClose(this, false, lboxItems.Items.Count > 0); };

            btnAddItems.Click += (s, e) => { ShowGoodServicePage(); };

            // The first tab puts focus on the item list; any other tab puts it on the
            // reverse-charge combo.
            tabDetails.SelectionChanged += (s, e) =>
            {
                var index = tabDetails.SelectedIndex;
                if (index == 0)
                    lboxItems.Focus();
                else
                    cboxReverseCharge.Focus();
            };

            // Enter opens the selected item for editing, and Delete removes every selected item
            // after confirmation.
            lboxItems.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Return)
                    LoadItem();
                else if (e.Key == Key.Delete)
                    DeleteSelectedItems();
            };

            lboxItems.MouseDoubleClick += (s, e) => { LoadItem(); };

            // The combos are filled first, then a fresh sale is bound and focus is moved to the
            // payment mode.
            this.Loaded += (s, e) =>
            {
                InitBindings();
                ResetBindings();
            };

            // Entering the shipped-to box copies the billed-to account into it, replacing any
            // earlier choice, unless no billed-to account is selected.
            cboxShippedTo.GotFocus += (s, e) =>
            {
                if (cboxBilledTo.SelectedIndex == -1)
                    return;

                cboxShippedTo.SelectedValue = cboxBilledTo.SelectedValue;
            };
        }

        #endregion Constructor

        #region Function(s)

        public event PropertyChangedEventHandler PropertyChanged;

        private void UpdateDetails()
        {
            if (!FormsValidatation.ValidateForm(this))
                return;

            // A header that passes validation is still refused if no goods or services were added.
            if (sale.Item.Count == 0)
            {
                MsgBox.Warning("Can't save an empty Invoice. Please add some Goods or Services to continue.", "No Items");
                return;
            }

            // The series is refreshed before NewInvoiceNumber uses it, so the number is drawn from
            // the current series.
            sale.Series = Helper.Series();

            // Totals are recomputed from the items rather than taken from the bound sale. For
            // example, lines of 2 x 50 and 1 x 30 give a BasicAmount of 130. Discount, CGST, SGST,
            // IGST and Cess are plain sums of the per-line values.
            var newSale = new Sales()
            {
                Id = sale.Id,
                PaymentMode = sale.PaymentMode,
                InvoiceDate = sale.InvoiceDate,
                InvoiceNo = sale.NewInvoiceNumber(sale.Series),
                AdvanceReceiptNo = sale.AdvanceReceiptNo,
                BillId = (int)cboxBilledTo.SelectedValue,
                ERNo = sale.ERNo,
                HandlingCharge = sale.HandlingCharge,
                InsuranceCharge = sale.InsuranceCharge,
                InterstateSale = sale.InterstateSale,
                Item = sale.Item,
                BasicAmount = sale.Item.Sum(a => a.Quantity* a.Rate),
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
                ShippedId = (int)cboxShippedTo.SelectedValue,
                SuppliedOn = sale.SuppliedOn,
                TransportMode = sale.TransportMode,
                UserId = sale.UserId,
                VehicleNo = sale.VehicleNo,
                PayByDate = sale.PayByDate,
                Status = 1
            };
            var salesId = Database.Insert(newSale, true);

            // If the header insert does not return a positive id, nothing is saved for the items
            // and no message is shown.
            if (salesId > 0)
            {
                // Each line needs the header's id as its SalesId before the bulk insert can link
                // it.
                foreach (var item in sale.Item)
                    item.SalesId = salesId;

                if (Database.BulkInsert(sale.Item.ToList(), true) > 0)
                {
                    // The id is copied onto newSale only after the items are stored, so posting
                    // runs against the saved header.
                    newSale.Id = salesId;
                    Transactions.PostSales(newSale, false);
                    MsgBox.Information("Sale Invoice added successfully.", "Add");
                    ResetBindings();
                }
                else
                    MsgBox.Error("The Goods or Services of this Invoice could not be saved. Please try again!", "Add");
            }
        }

        /// <summary>
        /// A null item means a new line; otherwise the existing line is edited. The dialog is
        /// modal, so focus returns to the list only after it closes.
        /// </summary>
        private void ShowGoodServicePage(SaleDetails item = null)
        {
            tabDetails.SelectedIndex = 0;
            var dialog = new DialogHostWindow(new ProductDialogPage(sale, item, new SaleDetails()));
            dialog.ShowDialog();
            lboxItems.Focus();
        }

        private void ResetBindings()
        {
            // SuppliedOn defaults to ten minutes after the invoice time, and the pay-by date
            // defaults to now.
            sale = new Sales()
            {
                Series = Helper.Series(),
                InvoiceDate = System.DateTime.Now,
                SuppliedOn = System.DateTime.Now.AddMinutes(10),
                PayByDate = System.DateTime.Now,
            };

            DataContext = sale;
            // The list is rebound because the new sale owns a new Item collection.
            lboxItems.ItemsSource = sale.Item;

            tabDetails.SelectedIndex = 0;
            cboxPaymentMode.Focus();
        }

        private void InitBindings()
        {
            // The numbers in Value are what SelectedValue yields through SelectedValuePath.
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

            // Both party lists show only accounts with Status 1, sorted by name. Each gets its own
            // query result.
            cboxBilledTo.ItemsSource = App.accounts.Where(a => a.Status == 1).OrderBy(a => a.Name);
            cboxShippedTo.ItemsSource = App.accounts.Where(a => a.Status == 1).OrderBy(a => a.Name);
            cboxBilledTo.DisplayMemberPath = "Name";
            cboxBilledTo.SelectedValuePath = "Id";
            cboxShippedTo.DisplayMemberPath = "Name";
            cboxShippedTo.SelectedValuePath = "Id";
            // Shipped-to starts on the first account, while billed-to starts with no selection.
            cboxShippedTo.SelectedIndex = 0;

            cboxPaymentMode.Focus();
        }

        private void DeleteSelectedItems()
        {
            if (!MsgBox.Question("Do you want to delete all selected items in the list?", "Delete")) return;

            var selItems = lboxItems.SelectedItems;
            // A new collection is built without the selected lines, and it replaces sale.Item. The
            // list and DataContext must then be rebound to that new collection.
            var tempItem = sale.Item.ToList();

            foreach (SaleDetails item in selItems)
                tempItem.Remove(item);

            sale.Item = new System.Collections.ObjectModel.ObservableCollection<SaleDetails>(tempItem);

            DataContext = sale;
            lboxItems.ItemsSource = sale.Item;
        }

        protected void LoadItem()
        {
            var item = (SaleDetails)lboxItems.SelectedItem;
            // Nothing happens when no line is selected.
            if (item == null) return;

            ShowGoodServicePage(item);
        }

        private void ReverseTax(object sender, KeyEventArgs e)
        {
            // Shift+5 in a tax box turns the percentage typed there into an amount of that total
            // tax, using the box's tooltip to pick which total. For example, with TotalCGST at 200
            // and the text "18", the box becomes 36.
            if (e.Key == Key.D5)
            {
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    var txt = e.OriginalSource as TextBox;
                    var tag = txt.ToolTip.ToString();

                    decimal totalTax = 0;
                    switch (tag)
                    {
                        case "CGST": totalTax = sale.TotalCGST; break;
                        case "SGST": totalTax = sale.TotalSGST; break;
                        case "IGST": totalTax = sale.TotalIGST; break;
                        case "Cess": totalTax = sale.TotalCess; break;
                        default: totalTax = 0; break;
                    }

                    decimal percentage = 0;
                    // Any "%" is stripped before parsing. Text that fails to parse leaves the
                    // percentage at 0, so the box becomes 0.
                    decimal.TryParse(txt.Text.Trim().Replace("%", ""), out percentage);
                    percentage = totalTax * percentage / 100;
                    txt.Text = percentage.ToString();
                }
            }
        }

        #endregion Function(s)
    }
}

/*
 * Lets the user pick an active product and enter quantity, rate, discount, serial number and
 * description, then writes the result as invoice lines into thisInvoice.Item. The invoice and its
 * lines are dynamic, and new lines take the runtime type of the empty item passed in. Key handlers
 * on the text boxes rewrite their own text: a percent discount becomes an amount, a tax-inclusive
 * rate becomes tax-exclusive, and "billed+free" quantity input is split. thisItem is the page's
 * DataContext and is replaced after each add, while addingFreeQuantity carries the free part from
 * the quantity box to AddItem.
 */
using Simplify.Core.Models;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Simplify.UI.Pages
{
    /// <summary>
    /// Interaction logic for ProductDialogPage.xaml
    /// </summary>
    public partial class ProductDialogPage : Page
    {
        #region Declaration
        private dynamic thisInvoice;
        private dynamic myItem;
        private dynamic editedItem;
        /// <summary>
        /// Set to true only when the constructor gets a non-null item; after that the product list
        /// is disabled and a selection change leaves the rate alone.
        /// </summary>
        private bool wasUpdating;
        private ThisItem thisItem;
        /// <summary>
        /// Filled when the quantity box loses focus with a "+" in it and cleared by AddItem;
        /// entering a quantity without "+" hides the notice but keeps this value.
        /// </summary>
        private decimal addingFreeQuantity;
        #endregion

        public ProductDialogPage(dynamic invoice, dynamic item, dynamic emptyItem)
        {
            thisInvoice = invoice;
            // The empty item only supplies a runtime type; AddItem builds fresh lines of that type.
            myItem = emptyItem;
            editedItem = item;

            InitializeComponent();

            btnAdd.Click += (s, e) =>
            {
                AddItem();
            };

            btnCancel.Click += (s, e) => Application.Current.Windows.OfType<DialogHostWindow>().SingleOrDefault().Close();

            tboxDiscount.PreviewKeyUp += (s, e) =>
            {
                // Shift with the 5 key types "%", so by key-up the box already holds something
                // like "5%", which is stripped before parsing.
                if (e.Key == Key.D5 && (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)))
                {
                    e.Handled = true;
                    // TryParse leaves a value at zero on empty or bad input, so the amount becomes 0.
                    decimal.TryParse(tboxQuantity.Text, out decimal quantity);
                    decimal.TryParse(tboxRate.Text, out decimal rate);
                    decimal.TryParse(tboxDiscount.Text.Trim().Replace("%", ""), out decimal discountPercent);
                    // Quantity 10, rate 50 and "5%" give 10 * 50 * 5 / 100 = 25, which replaces
                    // the percentage in the box.
                    decimal discountRupees = (quantity * rate * discountPercent) / 100;
                    tboxDiscount.Text = discountRupees.ToString();
                }
            };

            tboxQuantity.PreviewLostKeyboardFocus += (s, e) =>
            {
                string inputQuantity = tboxQuantity.Text;
                // Input like "10+2" keeps 10 as billed quantity and 2 as free quantity; an empty
                // side, as in "10+", counts as 0.
                if (inputQuantity.Contains("+"))
                {
                    string[] splitQuantity = inputQuantity.Split('+');
                    // Only the first two parts are read, so "10+2+1" gives 10 billed and 2 free.
                    decimal.TryParse(splitQuantity[1], out addingFreeQuantity);
                    decimal.TryParse(splitQuantity[0], out decimal billedQuantity);
                    tboxQuantity.Text = billedQuantity.ToString();
                    tblockFree.Text = addingFreeQuantity.ToString() + " Free quantity will be added this invoice.";
                    tblockFree.Visibility = Visibility.Visible;
                }
                else
                {
                    tblockFree.Visibility = Visibility.Collapsed;
                }
            };

            tboxRate.PreviewKeyDown += (s, e) =>
            {
                // R or the numpad divide key turns a rate that includes IGST into one without it.
                if (e.Key == Key.R || e.Key == Key.Divide)
                {
                    Items item = (Items)cboxGoodService.SelectedItem;
                    e.Handled = true;
                    // With no product chosen there is no IGST to take out.
                    if (item == null) return;
                    decimal.TryParse(tboxRate.Text, out decimal rate);
                    // With IGST 18, a rate of 118 becomes 118 * 100 / 118 = 100.00.
                    decimal ratewithoutgst = (rate * (100 / (100 + item.IGST)));
                    tboxRate.Text = ratewithoutgst.ToString("0.00");
                }

            };

            cboxGoodService.SelectionChanged += CboxGoodService_SelectionChanged;
            // InitSettings runs before the edit branch sets wasUpdating, so it makes a blank
            // ThisItem, which the edit branch then replaces with the prefilled one.
            InitSettings();

            if (item != null)
            {
                wasUpdating = true;
                // The edited line's values are copied into a new ThisItem, so changes in the form
                // reach the invoice only through AddItem.
                thisItem = new ThisItem()
                {
                    Id = item.ItemsId,
                    Name = item.GoodService,
                    Quantity = item.Quantity,
                    Rate = item.Rate,
                    Discount = item.Discount,
                    SerialNo = item.SerialNo,
                    Description = item.Description
                };

                btnAdd.Content = "_Update";
                cboxGoodService.IsEnabled = false;
                DataContext = thisItem;
            }

            Loaded += (s, e) =>
            {
                if (wasUpdating)
                    tboxQuantity.Focus();
                else
                    cboxGoodService.Focus();
            };

        }

        private void CboxGoodService_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Items item = (Items)cboxGoodService.SelectedItem;
            if (item == null || wasUpdating)
                return;

            // A PaymentMode of 0 takes the retail price, and any other value takes the wholesale
            // price.
            thisItem.Rate = thisInvoice.PaymentMode == 0 ? item.RetailPrice : item.WholesalePrice;
            tboxRate.Text = thisItem.Rate.ToString();
        }


        private void AddItem()
        {
            Items item = (Items)cboxGoodService.SelectedItem;
            if (item == null)
                return;

            // Both lines are built fresh from the empty item's type, but freeObj is used only when
            // there is a free quantity.
            dynamic currentObj = Activator.CreateInstance(myItem.GetType());
            dynamic freeObj = Activator.CreateInstance(myItem.GetType());

            currentObj.ItemsId = item.Id;
            currentObj.Quantity = thisItem.Quantity;
            currentObj.Rate = thisItem.Rate;
            currentObj.Discount = thisItem.Discount;
            currentObj.SerialNo = thisItem.SerialNo;
            currentObj.Description = thisItem.Description;

            // InterstateSale 1 keeps only IGST and 0 keeps only CGST and SGST; any other value
            // leaves all three set from the product.
            currentObj.CGST = thisInvoice.InterstateSale == 1 ? decimal.Zero : item.CGST;
            currentObj.SGST = thisInvoice.InterstateSale == 1 ? decimal.Zero : item.SGST;
            currentObj.IGST = thisInvoice.InterstateSale == 0 ? decimal.Zero : item.IGST;
            currentObj.Cess = item.Cess;

            if (addingFreeQuantity > 0)
            {
                freeObj.ItemsId = item.Id;
                freeObj.Quantity = addingFreeQuantity;
                // The free line is priced at zero, with no discount, but keeps the product's tax rates.
                freeObj.Rate = 0;
                freeObj.Discount = 0;
                freeObj.SerialNo = "";
                freeObj.Description = "";
                freeObj.CGST = thisInvoice.InterstateSale == 1 ? decimal.Zero : item.CGST;
                freeObj.SGST = thisInvoice.InterstateSale == 1 ? decimal.Zero : item.SGST;
                freeObj.IGST = thisInvoice.InterstateSale == 0 ? decimal.Zero : item.IGST;
                freeObj.Cess = item.Cess;
            }

            if (wasUpdating)
            {
                // The line opened for editing is swapped in place to keep its position.
                int foundIndex = thisInvoice.Item.IndexOf(editedItem);

                if (foundIndex != -1)
                {
                    // Inserting first pushes the old line to foundIndex + 1, which is the entry
                    // removed next; a free line built while editing is not added.
                    thisInvoice.Item.Insert(foundIndex, currentObj);
                    thisInvoice.Item.RemoveAt(foundIndex + 1);
                }

                // Editing ends the dialog, while adding keeps it open for the next product.
                Application.Current.Windows.OfType<DialogHostWindow>().SingleOrDefault().Close();
            }
            else
            {
                thisInvoice.Item.Add(currentObj);
                if (addingFreeQuantity > 0)
                    thisInvoice.Item.Add(freeObj);

                // A new ThisItem clears every bound field for the next entry.
                thisItem = new ThisItem();
                DataContext = thisItem;

                cboxGoodService.Focus();
            }

            // This reset runs in both branches, so a free quantity is applied to one add only.
            addingFreeQuantity = 0;
            tblockFree.Visibility = Visibility.Collapsed;
        }


        private void InitSettings()
        {
            // Only products with Status 1 are offered, sorted by name, and SelectedValuePath makes
            // the list's selected value the product Id.
            var filterdList = App.products.Where(a => a.Status == 1).OrderBy(a => a.Name);
            cboxGoodService.ItemsSource = filterdList;
            cboxGoodService.DisplayMemberPath = "Name";
            cboxGoodService.SelectedValuePath = "Id";

            thisItem = new ThisItem();
            DataContext = thisItem;

            if (wasUpdating)
                tboxQuantity.Focus();
            else
                cboxGoodService.Focus();
        }
    }
}

/*
 * Four ComboBox extension methods turn a WPF combo box into a type-to-filter search box. Each
 * attaches two handlers. PreviewKeyDown opens the drop-down when a typing key is pressed.
 * PreviewKeyUp either selects the first item on Down or reruns a case-insensitive substring filter
 * over a source, using the box's current text, and replaces ItemsSource. Products and accounts
 * come from App.products and App.accounts with Status equal to 1, while transactions and filter
 * options come from a caller-supplied list capped at 50 results. Each call adds new handlers, so
 * calling a method twice on one box attaches them twice.
 */
using Simplify.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Simplify.UI.Helpers
{
    public static class Extensions
    {
        public static void SetupProductsComboBox(this ComboBox comboBox)
        {
            // PreviewKeyDown
            comboBox.PreviewKeyDown += (s, e) =>
            {
                // Navigation, Escape, F2, F3 and Back leave the drop-down as it is, so deleting
                // text does not pop the list open.
                if (e.Key == Key.Return || e.Key == Key.Down || e.Key == Key.Up ||
                    e.Key == Key.Back || e.Key == Key.Escape || e.Key == Key.F2 || e.Key == Key.F3) return;

                if (!comboBox.IsDropDownOpen)
                {
                    comboBox.IsDropDownOpen = true;
                }
            };
            // PreviewKeyUp
            comboBox.PreviewKeyUp += (s, e) =>
            {
                // On the first Down with nothing selected, index 0 is chosen so arrow navigation
                // starts at the top, and the filter is not rerun.
                if (e.Key == Key.Down)
                {
                    if (comboBox.Items.Count > 0 && comboBox.SelectedIndex < 0)
                    {
                        comboBox.SelectedIndex = 0;
                    }
                    return;
                }

                // Back is absent from this list, so a backspace refilters with the shortened text.
                if (e.Key == Key.Return || e.Key == Key.Down || e.Key == Key.Up ||
                    e.Key == Key.Escape || e.Key == Key.F2 || e.Key == Key.F3) return;
                // CurrentDispatcher is the dispatcher of the thread raising the key event, so
                // Invoke runs the delegate synchronously on that thread.
                Dispatcher.CurrentDispatcher.Invoke(() =>
                {
                    // Both sides are lowercased, which makes matching case-insensitive, and empty
                    // text matches every item because Contains("") is true. For example, typing
                    // "PA" gives "pa", which matches "Paracetamol".
                    var search = comboBox.Text.ToLower();
                    // The query is deferred, so App.products is read when the combo box enumerates
                    // ItemsSource, not at this line.
                    var products = from a in App.products where a.Status == 1 && a.ProductWithBatchNo.ToLower().Contains(search) orderby a.Name select a;
                    comboBox.ItemsSource = products;
                    // SelectedValue becomes the matched item's Id, while the drop-down shows the
                    // ProductWithBatchNo text.
                    comboBox.DisplayMemberPath = "ProductWithBatchNo";
                    comboBox.SelectedValuePath = "Id";
                });
            };
        }

        public static void SetupAccountsComboBox(this ComboBox comboBox)
        {
            // PreviewKeyDown
            comboBox.PreviewKeyDown += (s, e) =>
            {
                // The sender is cast instead of using the captured comboBox; it is the same box,
                // because the handler is attached only to it.
                var c = (ComboBox)s;
                if (e.Key == Key.Return || e.Key == Key.Down || e.Key == Key.Up ||
                    e.Key == Key.Back || e.Key == Key.Escape || e.Key == Key.F2 || e.Key == Key.F3) return;

                if (!c.IsDropDownOpen)
                {
                    c.IsDropDownOpen = true;
                }
            };
            // PreviewKeyUp
            comboBox.PreviewKeyUp += (s, e) =>
            {
                var element = (ComboBox)s;
                if (e.Key == Key.Down)
                {
                    if (element.Items.Count > 0 && element.SelectedIndex < 0)
                    {
                        element.SelectedIndex = 0;
                    }
                    return;
                }

                if (e.Key == Key.Return || e.Key == Key.Down || e.Key == Key.Up ||
                    e.Key == Key.Escape || e.Key == Key.F2 || e.Key == Key.F3) return;
                Dispatcher.CurrentDispatcher.Invoke(() =>
                {
                    var search = element.Text.ToLower();
                    // Accounts match on Name only, with the same Status filter as products.
                    var accounts = from a in App.accounts where a.Status == 1 && a.Name.ToLower().Contains(search) orderby a.Name select a;
                    element.ItemsSource = accounts;
                    element.DisplayMemberPath = "Name";
                    element.SelectedValuePath = "Id";
                });
            };
        }

        public static void SetupTransactionsComboBox(this ComboBox comboBox, List<Ledgers> list)
        {
            // PreviewKeyDown
            comboBox.PreviewKeyDown += (s, e) =>
            {
                var c = (ComboBox)s;
                if (e.Key == Key.Return || e.Key == Key.Down || e.Key == Key.Up ||
                    e.Key == Key.Back || e.Key == Key.Escape || e.Key == Key.F2 || e.Key == Key.F3) return;

                if (!c.IsDropDownOpen)
                {
                    c.IsDropDownOpen = true;
                }
            };
            // PreviewKeyUp
            comboBox.PreviewKeyUp += (s, e) =>
            {
                var element = (ComboBox)s;
                if (e.Key == Key.Down)
                {
                    if (element.Items.Count > 0 && element.SelectedIndex < 0)
                    {
                        element.SelectedIndex = 0;
                    }
                    return;
                }

                if (e.Key == Key.Return || e.Key == Key.Down || e.Key == Key.Up ||
                    e.Key == Key.Escape || e.Key == Key.F2 || e.Key == Key.F3) return;
                Dispatcher.CurrentDispatcher.Invoke(() =>
                {
                    var search = element.Text.ToLower();
                    // Take(50) keeps the first 50 matches in Name order, so with 120 matching
                    // ledgers only the 50 alphabetically earliest appear. There is no Status
                    // filter here, and because the list is captured, later changes to it show up
                    // on the next keystroke.
                    var accounts = (from a in list where a.Name.ToLower().Contains(search) orderby a.Name select a).Take(50);
                    element.ItemsSource = accounts;
                    element.DisplayMemberPath = "Name";
                    element.SelectedValuePath = "Id";
                });
            };
        }

        public static void SetupComboBoxFilters(this ComboBox comboBox, List<ComboItem> list)
        {
            // PreviewKeyDown
            comboBox.PreviewKeyDown += (s, e) =>
            {
                var c = (ComboBox)s;
                if (e.Key == Key.Return || e.Key == Key.Down || e.Key == Key.Up ||
                    e.Key == Key.Back || e.Key == Key.Escape || e.Key == Key.F2 || e.Key == Key.F3) return;

                if (!c.IsDropDownOpen)
                {
                    c.IsDropDownOpen = true;
                }
            };
            // PreviewKeyUp
            comboBox.PreviewKeyUp += (s, e) =>
            {
                var element = (ComboBox)s;
                if (e.Key == Key.Down)
                {
                    if (element.Items.Count > 0 && element.SelectedIndex < 0)
                    {
                        element.SelectedIndex = 0;
                    }
                    return;
                }

                if (e.Key == Key.Return || e.Key == Key.Down || e.Key == Key.Up ||
                    e.Key == Key.Escape || e.Key == Key.F2 || e.Key == Key.F3) return;
                Dispatcher.CurrentDispatcher.Invoke(() =>
                {
                    var search = element.Text.ToLower();
                    // SelectedValuePath is Text, so SelectedValue is the displayed string itself
                    // rather than an id.
                    var options = (from a in list where a.Text.ToLower().Contains(search) orderby a.Text select a).Take(50);
                    element.ItemsSource = options;
                    element.DisplayMemberPath = "Text";
                    element.SelectedValuePath = "Text";
                });
            };
        }
    }
}

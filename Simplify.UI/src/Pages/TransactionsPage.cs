/*
 * Lists each voucher of one transaction type, newest number first, with its debit and credit
 * ledger names filled in, and lets the user search, open or delete them. The list is rebuilt on
 * each Loaded event and after a delete. Search filters the in-memory list and runs when the search
 * box loses focus. Enter or double-click opens the selected voucher on an update page, and Delete
 * removes every selected one after a prompt. PrintHelpers adds an extension that sends a print or
 * save command to the browser behind a WebBrowser control's document.
 */
using Simplify.Core;
using Simplify.Core.DataHelpers;
using Simplify.Core.Models;
using Simplify.UI.Helpers;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows.Input;

namespace Simplify.UI.Pages
{
    public static class PrintHelpers
    {
        public enum IECommandType
        {
            OLECMDID_SAVEAS = 4,
            OLECMDID_SAVECOPYAS = 5,
            OLECMDID_PRINT = 6,
            OLECMDID_PRINTPREVIEW = 7
        }
        /// <summary>
        /// Values run from 0 to 3 in declaration order and are passed unchanged as the option
        /// argument of ExecWB.
        /// </summary>
        public enum IECommandParameters
        {
            OLECMDEXECOPT_DODEFAULT,
            OLECMDEXECOPT_PROMPTUSER,
            LECMDEXECOPT_DONTPROMPTUSER,
            OLECMDEXECOPT_SHOWHELP
        }
        [
            ComImport,
            Guid("6D5140C1-7436-11CE-8034-00AA006009FA"),
            InterfaceType(ComInterfaceType.InterfaceIsIUnknown)
        ]
        private interface IOleServiceProvider
        {
            [PreserveSig]
            int QueryService(
                [In, MarshalAs(UnmanagedType.LPStruct)]
                                                    System.Guid guidService,
                [In, MarshalAs(UnmanagedType.LPStruct)]
                                                    System.Guid riid,
                [Out, MarshalAs(UnmanagedType.IDispatch)]
                                                    out object ppvObject);
        }
        /// <summary>
        /// Asks the document for the web browser service through IOleServiceProvider and calls
        /// ExecWB on the result late-bound. If the document does not implement that interface, or
        /// no object comes back, nothing happens and no error is raised.
        /// </summary>
        public static void ExecuteCurrentPage(this WebBrowser wbReports,  IECommandType type, IECommandParameters parameter)
        {
            IOleServiceProvider serviceProvider = wbReports.Document as IOleServiceProvider;

            if (serviceProvider != null)
            {
                System.Guid SID_SWebBrowserApp = new System.Guid("0002DF05-0000-0000-C000-000000000046");
                System.Guid IID_IWebBrowser2 = new System.Guid("D30C1661-CDAF-11d0-8A3E-00C04FC9E26E");

                object ppvObject;
                serviceProvider.QueryService(SID_SWebBrowserApp, IID_IWebBrowser2, out ppvObject);
                if (ppvObject != null)
                {
                    ((dynamic)ppvObject).ExecWB(type, parameter, null, null);
                }
            }
        }
    }
    public partial class TransactionsPage : Page
    {
        private List<TransactionsExt> dataSource;
        private int _tranType;

        public TransactionsPage(TransactionType tranType)
        {
            // Kept as an int so it can go straight into the query text in RefreshDataSource and be
            // cast back when an item is opened.
            _tranType = (int)tranType;
            this.InitializeComponent();
            if (tranType == TransactionType.Receipts)
            {
                Title = "Receipt Vouchers";
            }
            else if (tranType == TransactionType.Payments)
            {
                Title = "Payment Vouchers";
            }
            else if (tranType == TransactionType.Journal)
            {
                Title = "Journal Vouchers";
            }
            else if (tranType == TransactionType.Contra)
            {
                Title = "Contra Vouchers";
            }
            else
            {
                Title = "Unknown Vouchers";
            }

            btnNew.Click += (s, e) =>
            {
                NavigationService.Navigate(new AddTransactionPage(tranType));
            };

            btnClose.Click += (s, e) =>
            {
                Helper.GoBackOrClose(this, true, false);
            };
            // Filtering runs only when focus leaves the box, not on each keystroke.
            this.tbSearchBox.LostFocus += TbSearchBox_LostFocus;

            this.lboxItems.KeyDown += (s, e) =>
            {
                // The return keeps Enter from also reaching the Delete check.
                if (e.Key == Key.Return)
                {
                    LoadItem();
                    return;
                }
                if (e.Key == Key.Delete)
                {
                    DeleteSelectedItems();
                }
            };
            this.lboxItems.MouseDoubleClick += (s, e) =>
            {
                LoadItem();
            };
            this.Loaded += (s, e) =>
            {
                // Focusing the list here lets Enter and Delete act on it without a click.
                RefreshDataSource();
                lboxItems.Focus();
            };
        }
        private void RefreshDataSource()
        {
            var dbData = Database.Query($"SELECT * FROM Transactions WHERE Type={_tranType} ORDER BY TransactionNo DESC");
            // All ledgers are read once per refresh. Each transaction then scans this set twice to
            // resolve its debit and credit names by Id.
            var ledgers = Database.Select(new Ledgers());

            dataSource = new List<TransactionsExt>();
            foreach (var item in dbData)
            {
                var newItem = TransactionsExt.Convert(Transactions.GetData(item));
                newItem.DebitName = ledgers.Where((a) => (int)a["Id"] == newItem.Debit).FirstOrDefault()["Name"].ToString();
                newItem.CreditName = ledgers.Where((a) => (int)a["Id"] == newItem.Credit).FirstOrDefault()["Name"].ToString();
                dataSource.Add(newItem);
            }
            // The search handler swaps ItemsSource for a filtered view of this list, so dataSource
            // must stay the full set.
            lboxItems.ItemsSource = dataSource;
        }
        private void DeleteSelectedItems()
        {
            if (!MsgBox.Question("Do you want to delete all selected items in the list?", "Delete")) return;

            // Rows are deleted one at a time by Id only, and the list is reloaded afterwards
            // rather than edited in place.
            foreach (TransactionsExt item in lboxItems.SelectedItems)
            {
                Database.Delete(new Transactions { Id = item.Id });
            }
            RefreshDataSource();
        }
        protected void LoadItem()
        {
            var item = (TransactionsExt)lboxItems.SelectedItem;
            if (item == null) return;
            NavigationService.Navigate(new UpdateTransactionPage((TransactionType)_tranType, item));
        }
        private void TbSearchBox_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            if (tbSearchBox.Text != "")
            {
                // The transaction number must equal the whole search text, while the other fields
                // match on a case-insensitive substring. For example, searching 12 finds voucher
                // 12 but not 112 by number, yet still finds any remarks containing 12.
                string search = tbSearchBox.Text.ToLower();
                lboxItems.ItemsSource = dataSource.Where((a) =>
                                a.TransactionNo.ToString() == search ||
                                a.DebitName.ToLower().Contains(search) ||
                                a.CreditName.ToLower().Contains(search) ||
                                a.Remarks.ToLower().Contains(search) ||
                                a.ReferenceNo.ToLower().Contains(search));
            }
            else if (tbSearchBox.Text == "")
            {
                // Clearing the box restores the full list.
                lboxItems.ItemsSource = dataSource;
            }
        }
    }
}

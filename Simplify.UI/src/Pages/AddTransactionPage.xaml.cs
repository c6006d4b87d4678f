/*
 * Creates a new voucher of a given type. The constructor sets the page title. On load, the page
 * fills the debit and credit ledger lists for that type and binds a fresh blank Transactions
 * record. Clicking Add validates the bound record, assigns the next number in its series and
 * inserts it. On success it binds a new blank record that keeps the saved transaction date, so
 * several vouchers can be entered in a row.
 */
using Simplify.Core;
using Simplify.Core.DataHelpers;
using Simplify.Core.Models;
using Simplify.UI.Helpers;
using System;
using System.Linq;
using System.Windows;

namespace Simplify.UI.Pages
{
    /// <summary>
    /// Interaction logic for AddTransactionPage.xaml
    /// </summary>
    public partial class AddTransactionPage
    {
        private Transactions newItem;

        public AddTransactionPage(TransactionType tranType)
        {
            InitializeComponent();
            if (tranType == TransactionType.Receipts) Title = "New Receipt Voucher";
            else if (tranType == TransactionType.Payments) Title = "New Payment Voucher";
            else if (tranType == TransactionType.Journal) Title = "New Journal Voucher";
            else if (tranType == TransactionType.Contra) Title = "New Contra Voucher";
            else Title = "New Unknown Voucher";

            // Runs after the controls exist, so the combo boxes are filled before the blank record
            // is bound and focus moves to the debit box.
            Loaded += (s, e) =>
            {
                InitSetting(tranType);
                ResetBindings(tranType);
            };
            btnAdd.Click += (s, e) => UpdateDetails();
            btnCancel.Click += (s, e) => NavigationService.GoBack();
        }

        /// <summary>
        /// Default date for every new blank voucher; it starts at the page's creation time and
        /// takes the date of each voucher saved successfully.
        /// </summary>
        private DateTime lastTransactionDate = DateTime.Now;

        private void UpdateDetails()
        {
            if (!FormsValidatation.ValidateForm(this)) return;
            if (!FormsValidatation.ValidateTransactions(newItem, "Add")) return;
            // The number is assigned only after both validations pass, just before the insert,
            // from the series set when the record was reset.
            newItem.TransactionNo = newItem.NewTransactionNumber(newItem.Series);

            if (Database.Insert(newItem, false) > 0)
            {
                lastTransactionDate = newItem.TransactionDate;
                MsgBox.Information("Transaction added successfully.", "Add");
                // Uses the saved record's Type, so the next blank voucher is of the same kind.
                ResetBindings((TransactionType)newItem.Type);
            }
        }

        private void ResetBindings(TransactionType tranType)
        {
            // A new object each time, so the record just inserted is never edited through the
            // form; both dates default to lastTransactionDate.
            newItem = new Transactions
            {
                Amount = 0,
                Audited = 0,
                Completed = 1,
                Credit = 0,
                Debit = 0,
                Id = 0,
                InternalReference = 0,
                ReferenceNo = "",
                TransactionDate = lastTransactionDate,
                ValueDate = lastTransactionDate,
                Series = Helper.Series(),
                Remarks = "",
                Status = 1,
                TransactionNo = 0,
                Type = (int)tranType,
                UserId = 1
            };
            DataContext = newItem;
            cboxDebit.Focus();
        }

        private void InitSetting(TransactionType tranType)
        {
            // Keeps only ledgers with Status 1, sorted by name; the Where and OrderBy are
            // deferred, so each ToList below runs them again over the list fetched here.
            var ledgerList = Ledgers.GetList().Where(a => a.Status == 1).OrderBy(a => a.Name);
            var debitLedgerList = ledgerList.ToList();
            var creditLedgerList = ledgerList.ToList();
            // Receipts narrow the debit side and Payments the credit side to ledgers in group 8 or
            // 9; Contra narrows both, and any other type, such as Journal, leaves both lists full.
            if (tranType == TransactionType.Receipts)
                debitLedgerList = ledgerList.Where(a => a.GroupId == 8 || a.GroupId == 9).ToList();
            else if (tranType == TransactionType.Payments)
                creditLedgerList = ledgerList.Where(a => a.GroupId == 8 || a.GroupId == 9).ToList();
            else if (tranType == TransactionType.Contra)
            {
                debitLedgerList = ledgerList.Where(a => a.GroupId == 8 || a.GroupId == 9).ToList();
                creditLedgerList = ledgerList.Where(a => a.GroupId == 8 || a.GroupId == 9).ToList();
            }
            Extensions.SetupTransactionsComboBox(cboxDebit, debitLedgerList);
            Extensions.SetupTransactionsComboBox(cboxCredit, creditLedgerList);
        }
    }
}

/*
 * Edits an existing transaction: the page binds the passed item as its DataContext and fills the
 * debit and credit combo boxes on load. On Update it validates the form and writes every field
 * back as a Transactions record. A successful write shows a message and navigates back. A failed
 * validation or a false result from Database.Update leaves the page open with no further action
 * here.
 */
using System.Windows;
using System.Windows.Controls;
using Simplify.Core;
using Simplify.Core.DataHelpers;
using Simplify.Core.Models;
using Simplify.UI.Helpers;
using System.Linq;
using System.Collections.Generic;

namespace Simplify.UI.Pages
{
    public partial class UpdateTransactionPage: Page
    {
        TransactionsExt newItem;
        public UpdateTransactionPage(TransactionType tranType, TransactionsExt item)
        {
            this.newItem = item;
            this.InitializeComponent();
            if (tranType == TransactionType.Receipts)
            {
                Title = "Update Receipt Voucher # " + newItem.TransactionNo.ToString();
            }
            else if (tranType == TransactionType.Payments)
            {
                Title = "Update Payment Voucher # " + newItem.TransactionNo.ToString();
            }
            else if (tranType == TransactionType.Journal)
            {
                Title = "Update Journal Voucher # " + newItem.TransactionNo.ToString();
            }
            else if (tranType == TransactionType.Contra)
            {
                Title = "Update Contra Voucher # " + newItem.TransactionNo.ToString();
            }
            else
            {
                Title = "New Unknown Voucher # " + newItem.TransactionNo.ToString();
            }

            // InitSetting must run before the selected values are set, because the combo boxes
            // need their item lists and SelectedValuePath first.
            this.Loaded += (s, e) =>
            {
                InitSetting(tranType);
                ResetBindings();
                this.DataContext = newItem;
                cboxDebit.SelectedValue = item.Debit;
                cboxCredit.SelectedValue = item.Credit;
            };
            btnUpdate.Click += (s, e) =>
            {
                UpdateDetails();
            };
            btnCancel.Click += (s, e) =>
            {
                Helper.ConfirmAndClosePage(this);
            };
        }
        private void UpdateDetails()
        {
            if (!FormsValidatation.ValidateForm(this)) return;
            
            if (!FormsValidatation.ValidateTransactions(newItem, "Update")) return;

            // Each field is copied by hand into a new Transactions object, so a field added to the
            // model is not saved unless it is also listed here.
            if (Database.Update(new Transactions
            {
                Id = newItem.Id,
                Type = newItem.Type,
                Series = newItem.Series,
                TransactionNo = newItem.TransactionNo,
                InternalReference = newItem.InternalReference,
                ReferenceNo = newItem.ReferenceNo,
                TransactionDate = newItem.TransactionDate,
                ValueDate = newItem.ValueDate,
                Debit = newItem.Debit,
                Credit = newItem.Credit,
                Amount = newItem.Amount,
                Remarks = newItem.Remarks,
                Completed = newItem.Completed,
                Audited = newItem.Audited,
                UserId = newItem.UserId,
                Status = newItem.Status,
            }))
            {
                MsgBox.Information("Transaction updated successfully.", "Update");
                NavigationService.GoBack();
            }
        }
        private void ResetBindings()
        {
            dpTranDate.Focus();
        }

        private void InitSetting(TransactionType tranType)
        {
            // Only ledgers with Status 1 are offered, sorted by name. Journal keeps this full list
            // on both sides, while Receipts, Payments and Contra limit the debit side, the credit
            // side or both to ledgers in group 8 or 9.
            var lstLedgers = Ledgers.GetList()
                    .Where((a) => a.Status == 1)
                    .OrderBy(a => a.Name);
            List<Ledgers> lstDebit = lstLedgers.ToList();
            List<Ledgers> lstCredit = lstLedgers.ToList();

            if (tranType == TransactionType.Receipts)
            {
                lstDebit = lstLedgers.Where((a) => a.GroupId == 8 || a.GroupId == 9).ToList();
            }
            else if (tranType == TransactionType.Payments)
            {
                lstCredit = lstLedgers.Where((a) => a.GroupId == 8 || a.GroupId == 9).ToList();
            }
            else if (tranType == TransactionType.Contra)
            {
                lstDebit = lstLedgers.Where((a) => a.GroupId == 8 || a.GroupId == 9).ToList();
                lstCredit = lstLedgers.Where((a) => a.GroupId == 8 || a.GroupId == 9).ToList();
            }
            cboxDebit.SetupTransactionsComboBox(lstDebit);
            cboxCredit.SetupTransactionsComboBox(lstCredit);


            // Each list is then cut down to the ledger already on the transaction, so each box
            // offers only the current debit or credit. If that ledger is inactive or outside the
            // allowed groups, the list is empty.
            lstDebit = lstDebit.Where((a) => a.Id == newItem.Debit).ToList();
            lstCredit = lstCredit.Where((a) => a.Id == newItem.Credit).ToList();

            // These are assigned after SetupTransactionsComboBox, so the narrowed lists are what
            // the boxes show.
            cboxDebit.ItemsSource = lstDebit;
            cboxCredit.ItemsSource = lstCredit;

            cboxDebit.DisplayMemberPath = "Name";
            // Selecting by Id lets the Loaded handler match item.Debit and item.Credit against
            // each ledger's Id.
            cboxDebit.SelectedValuePath = "Id";
            cboxCredit.DisplayMemberPath = "Name";
            cboxCredit.SelectedValuePath = "Id";

            cboxDebit.SelectedIndex = 0;
            cboxCredit.SelectedIndex = 0;
        }
    }
}

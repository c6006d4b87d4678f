/*
 * Extends a transaction with display names for its debit and credit sides, and converts a plain
 * transaction into that form.
 */
using Simplify.Core.DataHelpers;
using System;

namespace Simplify.Core.Models
{
    public class TransactionsExt : Transactions
    {
        public string DebitName { get; set; }
        public string CreditName { get; set; }

        /// <summary>
        /// Copies each listed base property into a new instance and leaves DebitName and CreditName
        /// null for the caller to fill. A property added to Transactions stays at its default here
        /// unless it is added to this list too.
        /// </summary>
        public static TransactionsExt Convert(Transactions a)
        {
            return new TransactionsExt
            {
                Id = a.Id,
                Type = a.Type,
                Series = a.Series,
                TransactionNo = a.TransactionNo,
                InternalReference = a.InternalReference,
                ReferenceNo = a.ReferenceNo,
                TransactionDate = a.TransactionDate,
                ValueDate = a.ValueDate,
                Debit = a.Debit,
                Credit = a.Credit,
                Amount = a.Amount,
                Remarks = a.Remarks,
                Completed = a.Completed,
                Audited = a.Audited,
                UserId = a.UserId,
                Status = a.Status
            };
        }
    }
}

using System;
using System.Data;
using System.Linq;
using Simplify.Core.DataHelpers;

namespace Simplify.Core.Models
{
    public class Transactions
    {
        public int Id { get; set; }
        public int Type { get; set; }
        public string Series { get; set; }
        public int TransactionNo { get; set; }
        public int InternalReference { get; set; }
        public string ReferenceNo { get; set; }
        public DateTime TransactionDate { get; set; }
        public DateTime ValueDate { get; set; }
        /// <summary>
        /// Debit and Credit hold integer values, one for each side of the entry.
        /// </summary>
        public int Debit { get; set; }
        public int Credit { get; set; }
        public decimal Amount { get; set; }
        public string Remarks { get; set; }
        public int Completed { get; set; }
        public int Audited { get; set; }
        public int UserId { get; set; }
        public int Status { get; set; }

        /// <summary>
        /// Returns the highest TransactionNo of this voucher type in the given series plus one; a
        /// series with no vouchers of the type gives 1.
        /// </summary>
        public int NewTransactionNumber(string series)
        {
            return Database.Select(new Transactions { Series = series, Type = Type })
                .Select(a => (int)a["TransactionNo"]).DefaultIfEmpty(0).Max() + 1;
        }

        /// <summary>
        /// Posts a stored sale to the ledgers: the party's ledger is debited and the "Sales"
        /// ledger credited with the invoice value. forEditing first removes the entries already
        /// posted for that invoice's series and number.
        /// </summary>
        public static void PostSales(Sales invoice, bool forEditing)
        {
            Post(TransactionType.Sales, invoice.Id, invoice.Series, invoice.InvoiceNo, invoice.InvoiceDate,
                invoice.BilledTo.LedgerId, LedgerId("Sales"), invoice.InvoiceValue, invoice.UserId, forEditing);
        }

        /// <summary>
        /// Posts a stored purchase: the "Purchases" ledger is debited and the party's ledger
        /// credited with the invoice value.
        /// </summary>
        public static void PostPurchases(Purchases invoice, bool forEditing)
        {
            Post(TransactionType.Purchases, invoice.Id, invoice.Series, invoice.InvoiceNo, invoice.InvoiceDate,
                LedgerId("Purchases"), invoice.BilledTo.LedgerId, invoice.InvoiceValue, invoice.UserId, forEditing);
        }

        /// <summary>
        /// Posts a stored sales return to the ledgers, the reverse of a sale: the "Sales" ledger
        /// is debited and the party's ledger credited with the invoice value. forEditing first
        /// removes the entries already posted for that invoice's series and number.
        /// </summary>
        public static void PostSalesReturn(SalesReturn invoice, bool forEditing)
        {
            Post(TransactionType.SalesReturn, invoice.Id, invoice.Series, invoice.InvoiceNo, invoice.InvoiceDate,
                LedgerId("Sales"), invoice.BilledTo.LedgerId, invoice.InvoiceValue, invoice.UserId, forEditing);
        }

        /// <summary>
        /// Posts a stored purchase return, the reverse of a purchase: the party's ledger is
        /// debited and the "Purchases" ledger credited with the invoice value.
        /// </summary>
        public static void PostPurchasesReturn(PurchasesReturn invoice, bool forEditing)
        {
            Post(TransactionType.PurchasesReturn, invoice.Id, invoice.Series, invoice.InvoiceNo, invoice.InvoiceDate,
                invoice.BilledTo.LedgerId, LedgerId("Purchases"), invoice.InvoiceValue, invoice.UserId, forEditing);
        }

        private static int LedgerId(string name)
        {
            return Database.Select(new Ledgers { Name = name }).Select(a => (int)a["Id"]).First();
        }

        private static void Post(TransactionType type, int id, string series, int invoiceNo, DateTime date, int debit, int credit, decimal amount, int userId, bool forEditing)
        {
            // Pages find the entries of an invoice by its type, series and its number as ReferenceNo.
            if (forEditing)
                RemovePosted(type, series, invoiceNo);

            Database.Insert(new Transactions
            {
                Type = (int)type,
                Series = series,
                TransactionNo = invoiceNo,
                InternalReference = id,
                ReferenceNo = invoiceNo.ToString(),
                TransactionDate = date,
                ValueDate = date,
                Debit = debit,
                Credit = credit,
                Amount = amount,
                Remarks = "",
                Completed = 1,
                UserId = userId,
                Status = 1
            });
        }

        /// <summary>
        /// Removes the ledger entries posted for an invoice of the given type, series and number.
        /// </summary>
        public static void RemovePosted(TransactionType type, string series, int invoiceNo)
        {
            foreach (var posted in Database.Select(new Transactions { Type = (int)type, Series = series, ReferenceNo = invoiceNo.ToString() }).ToList())
                Database.Delete(new Transactions { Id = (int)posted["Id"] });
        }

        /// <summary>
        /// Maps one transaction row by column name. Every field is unboxed with a direct cast, so
        /// any NULL column, including Remarks or ReferenceNo, throws InvalidCastException rather
        /// than yielding null or zero. Amount must come back as a decimal value, and the flag
        /// columns must be stored as int, not bit.
        /// </summary>
        public static Transactions GetData(IDataRecord record)
        {
            return new Transactions
            {
                Id = (int)record["Id"],
                Type = (int)record["Type"],
                Series = (string)record["Series"],
                TransactionNo = (int)record["TransactionNo"],
                InternalReference = (int)record["InternalReference"],
                ReferenceNo = (string)record["ReferenceNo"],
                TransactionDate = (DateTime)record["TransactionDate"],
                ValueDate = (DateTime)record["ValueDate"],
                Debit = (int)record["Debit"],
                Credit = (int)record["Credit"],
                Amount = (decimal)record["Amount"],
                Remarks = (string)record["Remarks"],
                Completed = (int)record["Completed"],
                Audited = (int)record["Audited"],
                UserId = (int)record["UserId"],
                Status = (int)record["Status"]
            };
        }
    }
}

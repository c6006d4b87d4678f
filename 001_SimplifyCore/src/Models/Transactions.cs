using System;
using System.Data;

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

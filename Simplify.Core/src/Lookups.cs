/*
 * Numeric transaction type codes, with short print labels using the same numbers.
 */
namespace Simplify.Core
{
    public enum TransactionType { Receipts = 1, Payments = 2, Journal = 3, Contra = 4, Purchases = 5, PurchasesReturn = 6, Sales = 7, SalesReturn = 8 };
    public enum TransactionTypeForPrint { RPT = 1, PMT = 2, JRN = 3, CTR = 4, P = 5, PR = 6, S = 7, SR = 8 }
}

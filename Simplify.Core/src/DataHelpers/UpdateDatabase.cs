/*
 * Applies one-off database changes. Update runs each non-empty line of a force.sql file beside the
 * program as its own statement, ignoring failures, then deletes the file so it runs only once.
 * UpdateResources creates tables from an embedded script when querying Versions throws. It then
 * always calls UpdateTransactionLedgerIds, which repoints the ledgers on old sales and purchase
 * transactions and records version 1 so that the move happens once.
 */
using Simplify.Core.Helpers;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace Simplify.Core.DataHelpers
{
    public static class UpdateDatabase
    {
        public static bool Update()
        {
            bool isUpdated = false;

            var path = FileHelper.GetCurrentPath() + @"\force.sql";
            if (File.Exists(path))
            {
                var queries = File.ReadAllLines(path);
                foreach (var item in queries)
                {
                    if (item.Length > 0)
                    {
                        try
                        {
                            Database.NonQuery(item);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                File.Delete(path);

                // True whenever the file existed, even if every statement failed.
                isUpdated = true;
            }


            return isUpdated;
        }
    
        public static bool UpdateResources()
        {
            bool updated = false;

            IEnumerable<IDataRecord> list = null;
            try
            {
                list = Database.Query("SELECT * FROM Versions WHERE VersionId='1'");
            }
            catch (Exception)
            {
            }

            // Null here means the Versions query threw, which is taken to mean the table does not
            // exist yet.
            if (list == null)
            {
                // Splitting on newlines means each statement in the resource must sit on a single
                // line.
                var queries = CoreResources.add_table_v1.ToString().Split('\n');

                foreach (var item in queries)
                {
                    if (item.Length > 0)
                    {
                        try
                        {
                            Database.NonQuery(item);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                updated = true;
            }

            UpdateTransactionLedgerIds();

            return updated;

        }

        private static void UpdateTransactionLedgerIds()
        {
            var list = Database.Query("SELECT * FROM Versions WHERE VersionId='1'");
            // No version 1 row means the ledger move has not been done yet.
            if (list.Count() == 0)
            {
                // Each row maps an account Id (column 0) to its LedgerId (column 1), and both
                // loops below use it as their lookup.
                var accounts = Database.Query("SELECT Id, LedgerId FROM Accounts");
                var ledgers = Database.GetList<Models.Ledgers>();

                var salesLedger = ledgers.Where(a => a.Name == "Sales").FirstOrDefault();
                var purchasesLedger = ledgers.Where(a => a.Name == "Purchases").FirstOrDefault();

                int salesLedgerId = 0;
                int purchasesLedgerId = 0;

                if (salesLedger != null)
                {
                    salesLedgerId = salesLedger.Id;
                    // Type 7 is TransactionType.Sales: rows credited to the Sales ledger have
                    // their debit account replaced by that account's ledger. For example, with
                    // Sales ledger Id 3, a row with Debit 12 and an Accounts row with Id 12 and
                    // LedgerId 40, Debit is set to 40.
                    var salesTransactions = Database.Query("SELECT Id, Debit FROM Transactions WHERE Type=7 AND Credit=" + salesLedgerId);
                    foreach (var row in salesTransactions)
                    {
                        int id = int.Parse(row[0].ToString());
                        int oldLedgerId = int.Parse(row[1].ToString());
                        // An Id missing from Accounts is kept as it is, so the move always runs to
                        // the end and version 1 is recorded.
                        int newLedgerId = accounts.Where(a => int.Parse(a[0].ToString()) == oldLedgerId).Select(a => (int)a[1]).DefaultIfEmpty(oldLedgerId).First();

                        Database.NonQuery("UPDATE Transactions SET Debit=" + newLedgerId + " WHERE Id=" + id);
                    }
                }

                if (purchasesLedger != null)
                {
                    purchasesLedgerId = purchasesLedger.Id;
                    // Type 5 is TransactionType.Purchases, the mirror case: the credit side of
                    // rows debited to the Purchases ledger is replaced.
                    var purchasesTransactions = Database.Query("SELECT Id, Credit FROM Transactions WHERE Type=5 AND Debit=" + purchasesLedgerId);
                    foreach (var row in purchasesTransactions)
                    {
                        int id = int.Parse(row[0].ToString());
                        int oldLedgerId = int.Parse(row[1].ToString());
                        int newLedgerId = accounts.Where(a => int.Parse(a[0].ToString()) == oldLedgerId).Select(a => (int)a[1]).DefaultIfEmpty(oldLedgerId).First();

                        Database.NonQuery("UPDATE Transactions SET Credit=" + newLedgerId + " WHERE Id=" + id);
                    }
                }

                // Written after both loops, so later calls find the row and skip the move.
                Database.NonQuery("INSERT INTO Versions (VersionId) VALUES ('1')");
            }
        }
    }
}

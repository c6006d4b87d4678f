/*
 * Tests of the Database helper and the maintenance helpers that run against the same company file.
 * Each test starts from a fresh database, because xUnit builds a new instance of the class per
 * test and the constructor creates it. The tests check several things: row round trips, filters
 * that use only the values that are set, bulk-insert counts, identity reseeding after a full
 * delete, and raw queries typed as SQL Server Compact returns them. They also check that query
 * records expose their columns to data binding. The last tests cover the one-shot update script
 * and resource update, the backup copy, and registration messages stored and read back.
 */
using System;
using System.IO;
using System.Linq;
using Simplify.Core.DataHelpers;
using Simplify.Core.Helpers;
using Simplify.Core.Models;
using Xunit;

namespace Simplify.Tests
{
    public class DatabaseTests
    {
        public DatabaseTests()
        {
            // The asserts below rely on the state this leaves: an empty Items table, at least
            // three ledgers with the highest-Id one named Purchases, and one profile named Company
            // Name.
            TestDatabase.Create();
        }

        [Fact]
        public void InsertSelectUpdateDeleteRoundTrip()
        {
            var item = new Items { Name = "Syrup", BatchNo = "B12", Expiry = new DateTime(2027, 1, 31), RetailPrice = 12.50m, Status = 1 };
            int id = Database.Insert(item, true);
            Assert.True(id > 0);

            // Only Id is set, so the select filters on Id alone; GetData turns the returned record
            // back into an Items.
            var stored = Items.GetData(Database.Select(new Items { Id = id }).Single());
            // ProductWithBatchNo joins the name and batch with " - ".
            Assert.Equal("Syrup - B12", stored.ProductWithBatchNo);
            Assert.Equal(12.50m, stored.RetailPrice);
            Assert.Equal(new DateTime(2027, 1, 31), stored.Expiry);
            // Manufacturer was never set, yet it reads back as an empty string rather than null.
            Assert.Equal("", stored.Manufacturer);

            stored.RetailPrice = 15m;
            Assert.True(Database.Update(stored));
            // Reading the only row again shows that Update wrote the new price to the table, not
            // just to the object.
            Assert.Equal(15m, Items.GetList().Single().RetailPrice);

            Assert.True(Database.Delete(new Items { Id = id }));
            Assert.Empty(Items.GetList());
        }

        [Fact]
        public void SelectFiltersOnSetValuesOnly()
        {
            // Three rows are stored, two of them named A, so the two selects below can tell
            // filtered results from unfiltered ones.
            Database.BulkInsert(new[] { "A", "B", "A" }.Select(n => new Items { Name = n, Category = "x", Status = 1, Expiry = new DateTime(2027, 1, 31) }).ToList());
            Assert.Equal(2, Database.Select(new Items { Name = "A" }).Count());
            // An Items with nothing set adds no condition and matches every row.
            Assert.Equal(3, Database.Select(new Items()).Count());

            // The Id joins the other values with AND, whatever the order of the properties.
            int line = Database.Insert(new SaleDetails { SalesId = 7, Description = "", SerialNo = "" }, true);
            // Single passes only if SalesId and Id must both match.
            Assert.Single(Database.Select(new SaleDetails { SalesId = 7, Id = line }));

            // An unset date stays out of the filter under any culture.
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // Runs the same name filter under another culture; the finally restores the thread's
            // culture so later tests on this thread are unaffected.
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            try { Assert.Equal(2, Database.Select(new Items { Name = "A" }).Count()); }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
        }

        [Fact]
        public void BulkInsertCountsRowsOnlyWhenAsked()
        {
            var rows = new[] { "Red", "Blue" }.Select(n => new Items { Name = n }).ToList();
            // By default the return value is the number of rows written.
            Assert.Equal(2, Database.BulkInsert(rows));
            // Passing false still inserts, as the total of 4 below shows, but returns 0.
            Assert.Equal(0, Database.BulkInsert(rows, false));
            Assert.Equal(0, Database.BulkInsert(new System.Collections.Generic.List<Items>()));
            Assert.Equal(4, Database.GetList<Items>().Count());
        }

        [Fact]
        public void DeleteAllRestartsNumberingAtOne()
        {
            Database.Insert(new Items { Name = "One" });
            Database.Insert(new Items { Name = "Two" });
            // The first call removes rows and returns true; the second finds none and returns
            // false.
            Assert.True(Database.DeleteAll(new Items()));
            Assert.False(Database.DeleteAll(new Items()));
            // The identity restarts, so the first row after the wipe gets Id 1 again.
            Assert.Equal(1, Database.Insert(new Items { Name = "Again" }, true));
        }

        [Fact]
        public void QueryAndResultGiveSqlCeTypes()
        {
            // NonQuery returns the affected row count; the seeded ledgers fill Ids 1 to 3.
            Assert.Equal(3, Database.NonQuery("UPDATE Ledgers SET OpeningBalance=100 WHERE Id<=3"));
            var sums = Database.Query("SELECT SUM(OpeningBalance), COUNT(*) FROM Ledgers").Single();
            // The cast only succeeds if SUM comes back boxed as decimal; 3 ledgers x 100 = 300.
            Assert.Equal(300m, (decimal)sums[0]);
            // Result maps the raw rows onto Ledgers objects by column.
            var ledger = Database.Result<Ledgers>(Database.Query("SELECT TOP 1 * FROM Ledgers ORDER BY Id DESC")).Single();
            Assert.Equal("Purchases", ledger.Name);
            Assert.Equal("Company Name", Database.GetList<Profile>().Single().Name);
        }

        /// <summary>
        /// The account and profile pages bind the State combo to these records by column name.
        /// </summary>
        [Fact]
        public void QueryRecordsShowTheirColumnsToBinding()
        {
            var state = Database.Query("SELECT Id, Name FROM States ORDER BY Name").First();
            // Binding finds columns the same way, through TypeDescriptor properties named after
            // the query's columns.
            var columns = System.ComponentModel.TypeDescriptor.GetProperties(state);
            Assert.Equal("Andaman and Nicobar Islands", columns["Name"].GetValue(state));
            Assert.Equal(33, columns["Id"].GetValue(state));
        }

        [Fact]
        public void ForceScriptRunsOnceAndSkipsFailingLines()
        {
            // The script is read from force.sql beside the program; a blank line and an invalid
            // line sit between two valid updates.
            var path = FileHelper.GetCurrentPath() + @"\force.sql";
            File.WriteAllLines(path, new[] { "UPDATE Ledgers SET Name='Cash A/c' WHERE Id=1", "", "NOT SQL", "UPDATE Ledgers SET Status=0 WHERE Id=2" });
            // Update returns true when it ran a script and removes the file afterwards, so the
            // second call finds nothing and returns false.
            Assert.True(UpdateDatabase.Update());
            Assert.False(File.Exists(path));
            Assert.False(UpdateDatabase.Update());
            var ledgers = Ledgers.GetList();
            Assert.Equal("Cash A/c", ledgers.Single(a => a.Id == 1).Name);
            // The last line still ran after the invalid one was skipped.
            Assert.Equal(0, ledgers.Single(a => a.Id == 2).Status);
        }

        [Fact]
        public void UpdateResourcesAddsVersionsAndMovesSalesEntriesOnce()
        {
            int customer = Database.Insert(new Accounts { Name = "Ravi", LedgerId = 3 }, true);
            // The account's ledger is changed behind the model, so the moved debits must come from
            // the account's current LedgerId: 9, not 3.
            Database.NonQuery("UPDATE Accounts SET LedgerId=9 WHERE Id=" + customer);
            Database.Insert(new Transactions { Type = 7, Debit = customer, Credit = 3, Amount = 50m, TransactionDate = DateTime.Today, ValueDate = DateTime.Today });
            // A debit that names no account is kept, and the entries after it still move.
            Database.Insert(new Transactions { Type = 7, Debit = 99, Credit = 3, Amount = 20m, TransactionDate = DateTime.Today, ValueDate = DateTime.Today });
            Database.Insert(new Transactions { Type = 7, Debit = customer, Credit = 3, Amount = 30m, TransactionDate = DateTime.Today, ValueDate = DateTime.Today });

            Assert.True(UpdateDatabase.UpdateResources());
            // Debits that named the account now name its ledger 9; the debit of 99 matches no
            // account and is left as it was.
            Assert.Equal(new[] { 9, 99, 9 }, Database.Query("SELECT Debit FROM Transactions ORDER BY Id").Select(r => (int)r[0]));
            // The second call does nothing and returns false, and Versions holds a single row.
            Assert.False(UpdateDatabase.UpdateResources());
            Assert.Single(Database.Query("SELECT * FROM Versions"));
        }

        [Fact]
        public void BackupCopiesTheOpenCompanyFile()
        {
            var profile = Database.GetList<Profile>().Single();
            var folder = AppDomain.CurrentDomain.BaseDirectory + "Backup";
            // The expected name is fixed text plus the current date and hour, so the copy must be
            // made within that hour; deleting it first stops a copy from an earlier run from
            // passing.
            var copy = folder + "\\" + "2026-27_Company Name " + DateTime.Now.ToString("dd-MM-yyyy HH") + ".bak";
            File.Delete(copy);
            BackupDatabase.PerformBackup(profile);
            // The backup must be a byte-for-byte copy of the open database file.
            Assert.Equal(File.ReadAllBytes(Database.Filename), File.ReadAllBytes(copy));
        }

        [Fact]
        public void RegistrationMessageIsWrittenAndReadBack()
        {
            // A random suffix makes each run write under a key no earlier run used.
            var gst = "29ABCDE" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var written = CheckRegistration.GetMessageForThisCompany("{\"GSTin\":\"" + gst + "\",\"Message\":\"Renew soon\",\"Act\":\"stop\"}");
            Assert.Equal("stop", written.Act);
            var read = CheckRegistration.ReadMessageFromRegistry(gst);
            Assert.Equal("Renew soon", read.Message);
            Assert.Equal("stop", read.Act);
            // A GSTIN with nothing stored reads back as an empty message, not null.
            Assert.Equal("", CheckRegistration.ReadMessageFromRegistry(gst + "X").Message);
            // Text that is not JSON gives an object with a null GSTin instead of an exception.
            Assert.Null(CheckRegistration.GetMessageForThisCompany("not json").GSTin);
        }
    }
}

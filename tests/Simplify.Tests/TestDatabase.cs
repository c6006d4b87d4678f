using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Simplify.Core.DataHelpers;
using Simplify.Core.Models;
using Simplify.Reports;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Simplify.Tests
{
    /// <summary>
    /// A fresh company database file made from the script that ships with Core, opened through
    /// Database.Filename as the company window opens one.
    /// </summary>
    public static class TestDatabase
    {
        public static string Create()
        {
            var culture = new CultureInfo("en-IN");
            culture.DateTimeFormat.ShortDatePattern = "dd-MM-yyyy";
            Thread.CurrentThread.CurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentCulture = culture;

            var file = Path.Combine(Path.GetTempPath(), "simplify-" + Guid.NewGuid().ToString("N") + ".sdf");
            File.WriteAllBytes(file, new byte[0]);
            Database.Filename = file;
            Database.NonQuery(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Database", "company.sql")));

            // The line models cache the items, the return models the accounts and GSTR-1 the
            // profile and states, each once per process, as a program run opens one company; each
            // test's company starts with them empty.
            foreach (var type in new[] { typeof(InvoiceLine), typeof(SalesReturn), typeof(PurchasesReturn), typeof(GSTR1Report) })
                foreach (var field in type.GetFields(BindingFlags.NonPublic | BindingFlags.Static).Where(a => !a.IsLiteral && !a.IsInitOnly))
                    field.SetValue(null, null);
            return file;
        }
    }
}

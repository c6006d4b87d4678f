/*
 * Reads rows from an Excel workbook through the Jet OLE DB 4.0 provider and turns each into an
 * Items or Accounts object, returning the list without writing it anywhere. Each method opens the
 * file named by its argument, reads one whole worksheet into a list while the connection is open,
 * then maps columns by header name onto properties. HDR=Yes makes the first row the column names,
 * and IMEX=1 asks the provider to read mixed-type columns as text.
 */
using Simplify.Core.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;

namespace Simplify.Core.Helpers
{
   public static class ImportHelper
    {
        /// <summary>
        /// The workbook needs a sheet named Products; the $ in [Products$] addresses a worksheet
        /// rather than a named range.
        /// </summary>
        public static List<Items> importItems(string importFromFile)
        {
            List<Items> ItemsList = new List<Items>();
            List<IDataRecord> importList = new List<IDataRecord>();

            using (OleDbConnection oleDbConnection = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + importFromFile + ";Extended Properties=\"Excel 8.0;HDR=Yes;IMEX=1\";"))
            {
                using (OleDbCommand oleDbCommand = new OleDbCommand("SELECT * FROM [Products$]", oleDbConnection))
                {
                    oleDbConnection.Open();
                    importList = oleDbCommand.ExecuteReader().Cast<IDataRecord>().ToList();
                }
            }

            foreach(IDataRecord row in importList)
            {
                Items item = new Items();

                // Convert.ToInt32 and Convert.ToDecimal accept numbers held as text, but an empty
                // cell comes back as DBNull and makes them throw; each named column must exist or
                // the indexer throws. Id is read from the sheet although Database.Insert and
                // BulkInsert leave id out of what they write.
                item.Id= Convert.ToInt32(row["Id"]);
                item.Type = Convert.ToInt32(row["Type"]);
                // ToString on an empty cell gives an empty string rather than failing.
                item.HSNSAC = row["HSNSAC"].ToString();
                item.Name = row["Name"].ToString();
                item.Description = row["Description"].ToString();
                item.Manufacturer = row["Manufacturer"].ToString();
                item.Category = row["Category"].ToString();
                item.BatchNo = row["BatchNo"].ToString();
                // Expiry is cast, not converted, so the cell must come back as a date; text or an
                // empty cell makes the cast throw.
                item.Expiry = (DateTime)row["Expiry"];
                item.MRP = Convert.ToDecimal(row["MRP"]);
                item.Unit = row["Unit"].ToString();
                item.CGST = Convert.ToDecimal(row["CGST"]);
                item.SGST = Convert.ToDecimal(row["SGST"]);
                item.IGST = Convert.ToDecimal(row["IGST"]);
                item.Cess = Convert.ToDecimal(row["Cess"]);
                item.OpeningStockQuantity = Convert.ToDecimal(row["OpeningStockQuantity"]);
                item.OpeningStockValue = Convert.ToDecimal(row["OpeningStockValue"]);
                item.RetailPrice = Convert.ToDecimal(row["RetailPrice"]);
                item.WholesalePrice = Convert.ToDecimal(row["WholesalePrice"]);
                item.Status = Convert.ToInt32(row["Status"]);

                ItemsList.Add(item);
            }

            return ItemsList;
        }

        /// <summary>
        /// Same steps as importItems, reading the Accounts worksheet.
        /// </summary>
        public static List<Accounts> importAccounts(string importFromFile)
        {
            List<Accounts> AccountsList = new List<Accounts>();
            List<IDataRecord> importList = new List<IDataRecord>();

            using (OleDbConnection oleDbConnection = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + importFromFile + ";Extended Properties=\"Excel 8.0;HDR=Yes;IMEX=1\";"))
            {
                using (OleDbCommand oleDbCommand = new OleDbCommand("SELECT * FROM [Accounts$]", oleDbConnection))
                {
                    oleDbConnection.Open();
                    importList = oleDbCommand.ExecuteReader().Cast<IDataRecord>().ToList();
                }
            }

            foreach (IDataRecord row in importList)
            {
                Accounts account = new Accounts();

                account.Id= Convert.ToInt32(row["Id"]);
                account.LedgerId =  Convert.ToInt32(row["LedgerId"]);
                account.Name = row["Name"].ToString();
                account.Alias = row["Alias"].ToString();
                account.Address = row["Address"].ToString();
                account.City = row["City"].ToString();
                account.Pincode = row["Pincode"].ToString();
                account.StateId = Convert.ToInt32(row["StateId"]);
                // Convert.ToString and ToString both give an empty string for an empty cell, so
                // only the numeric columns Id, LedgerId, StateId, CreditDays, CreditAmount and
                // Status need a value.
                account.Phone = Convert.ToString(row["Phone"]);
                account.Fax = Convert.ToString(row["Fax"]);
                account.Mobile = row["Mobile"].ToString();
                account.Email = Convert.ToString(row["Email"]);
                account.Website = Convert.ToString(row["Website"]);
                account.GSTin = Convert.ToString(row["GSTin"]);
                account.UniqueId = Convert.ToString(row["UniqueId"]);
                account.AadhaarNo = Convert.ToString(row["AadhaarNo"]);
                account.PAN = Convert.ToString(row["PAN"]);
                account.DrugLicense = Convert.ToString(row["DrugLicense"]);
                account.Others = Convert.ToString(row["Others"]);
                account.CreditDays = Convert.ToInt32(row["CreditDays"]);
                account.CreditAmount = Convert.ToDecimal(row["CreditAmount"]);
                account.Status = Convert.ToInt32(row["Status"]);

                AccountsList.Add(account);
            }

            return AccountsList;
        }
    }
}

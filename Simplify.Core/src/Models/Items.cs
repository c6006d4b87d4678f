/*
 * Holds one product or service as read from a data row. GetData maps each column by name, and
 * GetList loads every row through Database into a new list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Simplify.Core.DataHelpers;

namespace Simplify.Core.Models
{
    /// <summary>
    /// One product or service, with its tax rates in percent and its opening stock.
    /// </summary>
    public class Items
    {
        public int Id { get; set; }
        public int Type { get; set; }
        public string HSNSAC { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Manufacturer { get; set; }
        public string Category { get; set; }
        public string BatchNo { get; set; }
        public DateTime Expiry { get; set; }
        public decimal MRP { get; set; }
        public string Unit { get; set; }
        public decimal CGST { get; set; }
        public decimal SGST { get; set; }
        public decimal IGST { get; set; }
        public decimal Cess { get; set; }
        public decimal OpeningStockQuantity { get; set; }
        public decimal OpeningStockValue { get; set; }
        public decimal RetailPrice { get; set; }
        public decimal WholesalePrice { get; set; }
        public int Status { get; set; }

        /// <summary>
        /// The name with the batch after it, as the sale and return lines show it.
        /// </summary>
        public string ProductWithBatchNo
        {
            // A null or empty BatchNo gives the name alone. A null Name with batch "B7" gives " -
            // B7", because concatenation treats null as empty.
            get { return Name + (string.IsNullOrEmpty(BatchNo) ? "" : " - " + BatchNo); }
        }

        public static List<Items> GetList()
        {
            // ToList builds a fresh list on each call, so callers can change it without touching
            // any other caller's copy.
            return Database.GetList<Items>().ToList();
        }

        /// <summary>
        /// Each cast is an unboxing, so a column must hold exactly that .NET type. A DBNull, or for
        /// example a long in an int column, throws InvalidCastException and no Items is returned.
        /// </summary>
        public static Items GetData(IDataRecord record)
        {
            return new Items
            {
                Id = (int)record["Id"],
                Type = (int)record["Type"],
                HSNSAC = (string)record["HSNSAC"],
                Name = (string)record["Name"],
                Description = (string)record["Description"],
                Manufacturer = (string)record["Manufacturer"],
                Category = (string)record["Category"],
                BatchNo = (string)record["BatchNo"],
                Expiry = (DateTime)record["Expiry"],
                MRP = (decimal)record["MRP"],
                Unit = (string)record["Unit"],
                CGST = (decimal)record["CGST"],
                SGST = (decimal)record["SGST"],
                IGST = (decimal)record["IGST"],
                Cess = (decimal)record["Cess"],
                OpeningStockQuantity = (decimal)record["OpeningStockQuantity"],
                OpeningStockValue = (decimal)record["OpeningStockValue"],
                RetailPrice = (decimal)record["RetailPrice"],
                WholesalePrice = (decimal)record["WholesalePrice"],
                Status = (int)record["Status"]
            };
        }
    }
}

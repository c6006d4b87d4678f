using System.Collections.Generic;
using System.Data;
using System.Linq;
using Simplify.Core.DataHelpers;

namespace Simplify.Core.Models
{
    /// <summary>
    /// One ledger row, held under a group. Ledgers 1 and 2 belong to the program and are never
    /// deleted.
    /// </summary>
    public class Ledgers
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int GroupId { get; set; }
        public decimal OpeningBalance { get; set; }
        public int Status { get; set; }

        public static Ledgers GetData(IDataRecord record)
        {
            return new Ledgers
            {
                Id = (int)record["Id"],
                Name = (string)record["Name"],
                GroupId = (int)record["GroupId"],
                OpeningBalance = (decimal)record["OpeningBalance"],
                Status = (int)record["Status"]
            };
        }

        public static List<Ledgers> GetList()
        {
            return Database.GetList<Ledgers>().ToList();
        }
    }
}

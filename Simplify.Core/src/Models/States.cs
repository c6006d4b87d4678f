/*
 * Loads state rows from the database: GetList passes a new, empty States to Database.Select and
 * turns each record it returns into a States through GetData.
 */
using System.Collections.Generic;
using System.Data;
using Simplify.Core.DataHelpers;

namespace Simplify.Core.Models
{
    public class States
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }

        /// <summary>
        /// The casts unbox each column as is, so a DBNull or differently typed value in Id, Name or
        /// Code throws InvalidCastException.
        /// </summary>
        public static States GetData(IDataRecord record)
        {
            return new States()
                {
                    Id = (int)record["Id"],
                    Name = (string)record["Name"],
                    Code = (string)record["Code"]
                };
        }

        public static List<States> GetList()
        {
            var list = new List<States>();
            foreach (var item in Database.Select(new States()))
            {
                list.Add(GetData(item));
            }
            return list;
        }
    }
}

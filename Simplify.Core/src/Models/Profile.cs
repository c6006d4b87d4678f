/*
 * Holds the company's details as read from one data row, mapping each column by name with unboxing
 * casts.
 */
using System;
using System.Data;

namespace Simplify.Core.Models
{
    /// <summary>
    /// The company's own details, one row a database. Fiscal is the first day of its fiscal year.
    /// </summary>
    public class Profile
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string Pincode { get; set; }
        public int StateId { get; set; }
        public string Phone { get; set; }
        public string Fax { get; set; }
        public string Mobile { get; set; }
        public string Email { get; set; }
        public string Website { get; set; }
        public string GSTin { get; set; }
        public DateTime Fiscal { get; set; }

        /// <summary>
        /// A column that is null or holds another .NET type makes the cast throw
        /// InvalidCastException. The exception leaves the initializer, so no partly filled Profile
        /// is returned.
        /// </summary>
        public static Profile GetData(IDataRecord record)
        {
            return new Profile
            {
                Id = (int)record["Id"],
                Name = (string)record["Name"],
                Address = (string)record["Address"],
                City = (string)record["City"],
                Pincode = (string)record["Pincode"],
                StateId = (int)record["StateId"],
                Phone = (string)record["Phone"],
                Fax = (string)record["Fax"],
                Mobile = (string)record["Mobile"],
                Email = (string)record["Email"],
                Website = (string)record["Website"],
                GSTin = (string)record["GSTin"],
                Fiscal = (DateTime)record["Fiscal"]
            };
        }
    }
}

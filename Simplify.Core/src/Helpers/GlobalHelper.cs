/*
 * Holds shared helpers: reminder messages for the company profile, date and money formatting,
 * chained discount arithmetic, and a disk serial number read through WMI.
 */
using Simplify.Core.Models;
using System;
using System.Management;

namespace Simplify.Core.Helpers
{
    public static class GlobalHelper
    {
        public const string NoMobile = "Hey! You don't have a mobile number in your Company Profile. Please update it. It will help you get assistance a lot quicker...";
        public const string NoGSTin = "Hey! Your Company isn't updated with the GSTIN. If you are taxable under GST, you need to update your appropriate GSTIN in your company profile ...";
        public const string AllGood = "";
        /// <summary>
        /// Returns the property from the first instance whose value reads and converts. Instances
        /// that throw, for example on a null value, are skipped. It returns an empty string when
        /// none succeed.
        /// </summary>
        private static string Identifier(string wmiClass, string wmiProperty)
        {
            string result = "";
            ManagementClass mc = new ManagementClass(wmiClass);
            foreach (ManagementObject mo in mc.GetInstances())
            {
                if (result == "")
                {
                    try
                    {
                        result = mo[wmiProperty].ToString();
                        break;
                    }
                    catch
                    {
                    }
                }
            }
            return result;
        }
        public static string DateTimeToFiscalString(this DateTime value)
        {
            // The second part is the two-digit year of the day before the same date a year later.
            // A date in April of 2023 gives "2023-24", but January 1 of 2023 gives "2023-23".
            return value.Year + "-" + value.AddYears(1).AddDays(-1).ToString("yy");
        }
        public static string ClientTypeName(int clientType)
        {
            // Only 11 maps to Customer; every other value, including 0, maps to Supplier.
            return clientType == 11 ? "Customer" : "Supplier";
        }

        public static DateTime EndOfDate(this DateTime upto)
        {
            // Rebuilds the date as text at 23:59:59 and parses it back, so milliseconds are
            // dropped.
            return Convert.ToDateTime($"{upto.Year}-{upto.Month}-{upto.Day} 23:59:59");
        }

        public static string ZeroHyphen(decimal value)
        {
            return value == 0m ? "-" : $"{value:0.00}";
        }

        public static string GetHardDiskSerialNumber()
        {
            return Identifier("Win32_DiskDrive", "SerialNumber").Trim();
        }

        public static decimal FinalDiscountAmount(decimal originalAmount, string discountRates)
        {
            decimal finalDiscount = 0m;
            decimal rate = originalAmount;
            // Rates are comma-separated percentages, each applied to what the earlier ones left.
            // With 1000 and "10, 5", the first gives 100, then 5% of 900 gives 45, for 145 in all.
            // An entry that does not parse counts as 0%.
            var discountRate = discountRates.Replace(" ", "").Split(new char[] { ',' });
            if (discountRate.Length > 0)
            {
                for (int i = 0; i < discountRate.Length; i++)
                {
                    decimal.TryParse(discountRate[i], out decimal discount);
                    decimal disAmt = rate * (discount / 100);
                    finalDiscount += disAmt;
                    rate -= disAmt;
                }
            }
            return finalDiscount;
        }
    }
}

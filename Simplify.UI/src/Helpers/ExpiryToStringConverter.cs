/*
 * Shows a date as a two-digit month and a two-digit year joined by a dash, or as an empty string
 * when its year is 1900, the same year the foreground converter leaves uncoloured.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Simplify.UI.Helpers
{
    public class ExpiryToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var dateVal = (DateTime)value;
            if (dateVal.Year != 1900)
            {
                return dateVal.ToString("MM-yy");
            }
            return "";
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

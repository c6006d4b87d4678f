/*
 * Chooses a text brush from how far a date lies from now: 30 days or less gives red, up to 60 days
 * gives blue, and anything later gives plain black or white. Each colour switches to a lighter
 * shade when App.ThemeBackground is "dark" in any letter case.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Simplify.UI.Helpers
{
    public class ExpiryToForegroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var dateVal = (DateTime)value;
            // A date in year 1900 skips both warning bands. Past dates have negative TotalDays, so
            // they fall in the 30-day band. A date 45 days ahead fails this test but passes the
            // next one.
            if (dateVal.Year != 1900 && (dateVal - DateTime.Now).TotalDays <= 30)
            {
                if (App.ThemeBackground.ToLower() == "dark")
                {
                    return new SolidColorBrush(Colors.Tomato);
                }
                else
                {
                    return new SolidColorBrush(Colors.Red);
                }
            }
            if (dateVal.Year != 1900 && (dateVal - DateTime.Now).TotalDays <= 60)
            {
                if (App.ThemeBackground.ToLower() == "dark")
                {
                    return new SolidColorBrush(Colors.Cyan);
                }
                else
                {
                    return new SolidColorBrush(Colors.Blue);
                }
            }
            if (App.ThemeBackground.ToLower() == "dark")
            {
                return new SolidColorBrush(Colors.White);
            }
            else
            {
                return new SolidColorBrush(Colors.Black);
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

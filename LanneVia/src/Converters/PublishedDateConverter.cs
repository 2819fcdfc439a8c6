/*
 * Turns a bound DateTime into a German "published on" label in local time. ConvertBack is not
 * supported.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace LanneVia.Converters
{
    public class PublishedDateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a DateTime or the cast throws. A value of unspecified kind is
            // treated as UTC.
            return FormatDate(((DateTime)value).ToLocalTime());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private string FormatDate(DateTime localDate)
        {
            string deDate = "Veröffentlicht am ";
            // The day and month are written without leading zeros.
            deDate += localDate.ToString("d.M.yyyy");
            return deDate;
        }
    }
}

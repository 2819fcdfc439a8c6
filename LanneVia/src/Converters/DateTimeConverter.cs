/*
 * Shows a bound DateTime as a formatted date and time by converting it to local time and passing
 * it to General.CreateDateTime; conversion is one way only.
 */
using LanneVia.Helpers;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace LanneVia.Converters
{
	public class DateTimeConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The value must be a non-null DateTime; ToLocalTime treats a value of Unspecified
			// kind as UTC.
			return this.FormatDate(((DateTime)value).ToLocalTime());
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		string FormatDate(DateTime localDate)
		{
			return General.CreateDateTime(localDate, true, true);
		}
	}
}

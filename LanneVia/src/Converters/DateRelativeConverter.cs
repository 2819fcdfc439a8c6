/*
 * Shows a bound DateTime as a short, user-friendly relative date by converting it to local time
 * and passing it to General.CreateUserFriendlyDate; conversion is one way only.
 */
using LanneVia.Helpers;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace LanneVia.Converters
{
	public class DateRelativeConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The value must be a non-null DateTime; ToLocalTime treats a value of Unspecified
			// kind as UTC.
			return this.relativeDate(((DateTime)value).ToLocalTime());
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		string relativeDate(DateTime localDate)
		{
			return General.CreateUserFriendlyDate(localDate, true, true);
		}
	}
}

using System;
using System.Globalization;
using LanneVia.Helpers;
using Xamarin.Forms;

namespace LanneVia.Converters
{
	/// <summary>
	/// Relative German date ("Vor 5 Minuten", "Gestern", "21. Mai") of a UTC DateTime or
	/// DateTime?; null gives an empty text.
	/// </summary>
	public class TimeAgoConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is DateTime date)
			{
				return General.CreateUserFriendlyDate(date.ToLocalTime(), true, true);
			}

			return string.Empty;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}

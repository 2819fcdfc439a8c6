using System;
using System.Globalization;
using Xamarin.Forms;

namespace LanneVia.Converters
{
	/// <summary>
	/// Visible (true) only for a non-empty text; takes a string or a FormattedString,
	/// whose text is its spans joined. Null gives false.
	/// </summary>
	public class HideIfEmptyConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is FormattedString formattedString)
			{
				return !string.IsNullOrEmpty(formattedString.ToString());
			}

			return !string.IsNullOrEmpty(value?.ToString());
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}

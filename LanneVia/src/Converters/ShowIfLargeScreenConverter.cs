using System;
using System.Globalization;
using Xamarin.Forms;

namespace LanneVia.Converters
{
	/// <summary>
	/// True on a wide screen, where a ranking row shows name and score side by side; the
	/// opposite of ShowIfSmallScreenConverter.
	/// </summary>
	public class ShowIfLargeScreenConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return !ShowIfSmallScreenConverter.IsSmallScreen();
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}

using System;
using System.Globalization;
using Xamarin.Forms;

namespace LanneVia.Converters
{
	/// <summary>
	/// Visible (true) only for 0 or null; the opposite of HideIfZeroConverter.
	/// </summary>
	public class ShowIfZeroConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value == null || System.Convert.ToInt64(value) == 0;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}

using System;
using System.Globalization;
using Xamarin.Forms;

namespace LanneVia.Converters
{
	/// <summary>
	/// Marks a count of new items with a dot in front ("● 3"); 0 or null shows nothing.
	/// </summary>
	public class DotNumberConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null || System.Convert.ToInt64(value) == 0)
			{
				return string.Empty;
			}

			return "● " + value;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}

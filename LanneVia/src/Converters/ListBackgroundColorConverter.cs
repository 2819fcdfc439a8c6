using System;
using System.Globalization;
using Xamarin.Forms;

namespace LanneVia.Converters
{
	/// <summary>
	/// Alternating list rows: true gets the alternate row background, false the normal
	/// content background.
	/// </summary>
	public class ListBackgroundColorConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is bool b && b)
			{
				return (Color)Application.Current.Resources["ListAlternateRowBackgroundColor"];
			}

			return (Color)Application.Current.Resources["AppContentBackgroundColor"];
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}

using System;
using System.Globalization;
using Xamarin.Forms;

namespace LanneVia.Converters
{
	/// <summary>
	/// Background of a news item by IsTapped: unread items (false) get the secondary
	/// (alternate row) colour, read ones the normal content background.
	/// </summary>
	public class SecondaryColorIfFalseConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is bool b && b)
			{
				return (Color)Application.Current.Resources["AppContentBackgroundColor"];
			}

			return (Color)Application.Current.Resources["ListAlternateRowBackgroundColor"];
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}

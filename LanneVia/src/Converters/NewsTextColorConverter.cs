using System;
using System.Globalization;
using Xamarin.Forms;

namespace LanneVia.Converters
{
	/// <summary>
	/// Text colour of a news item by IsTapped: read items are dimmed.
	/// </summary>
	public class NewsTextColorConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is bool b && b)
			{
				return (Color)Application.Current.Resources["NewsItemTextTappedColor"];
			}

			return (Color)Application.Current.Resources["NewsItemTextColor"];
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}

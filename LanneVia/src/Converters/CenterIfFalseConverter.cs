using System;
using System.Globalization;
using Xamarin.Forms;

namespace LanneVia.Converters
{
	/// <summary>
	/// Vertical place of a question card's text: at the bottom over the picture when the
	/// question text is shown (true), centred when it is not (false).
	/// </summary>
	public class CenterIfFalseConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value is bool b && b ? LayoutOptions.EndAndExpand : LayoutOptions.CenterAndExpand;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}

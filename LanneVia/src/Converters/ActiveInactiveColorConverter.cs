using System;
using System.Globalization;
using Xamarin.Forms;

namespace LanneVia.Converters
{
	/// <summary>
	/// Background of a button that is only active when the bound bool is true, e.g. a
	/// checkbox's IsChecked.
	/// </summary>
	public class ActiveInactiveColorConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is bool b && b)
			{
				return (Color)Application.Current.Resources["ButtonSelectedBackgroundColor"];
			}

			return (Color)Application.Current.Resources["ButtonInactiveBackgroundColor"];
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}

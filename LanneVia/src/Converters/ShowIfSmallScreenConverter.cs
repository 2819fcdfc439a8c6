using System;
using System.Globalization;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LanneVia.Converters
{
	/// <summary>
	/// True on a narrow screen (under 360 device-independent units wide), where a ranking row
	/// stacks name and score; the bound value only triggers the check.
	/// </summary>
	public class ShowIfSmallScreenConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return IsSmallScreen();
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		private const double SmallScreenMaxWidth = 360;

		internal static bool IsSmallScreen()
		{
			DisplayInfo display = DeviceDisplay.MainDisplayInfo;
			return display.Width / display.Density < SmallScreenMaxWidth;
		}
	}
}

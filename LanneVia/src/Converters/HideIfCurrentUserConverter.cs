using System;
using System.Globalization;
using LanneVia.Helpers;
using Xamarin.Forms;

namespace LanneVia.Converters
{
	/// <summary>
	/// False for the current user's UserID, so that user's own row hides what does not
	/// apply to them; true for everyone else.
	/// </summary>
	public class HideIfCurrentUserConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return !(value is Guid userID && userID == Settings.UserGUID);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}

using System;
using System.Globalization;
using LanneVia.Helpers;
using Xamarin.Forms;

namespace LanneVia.Converters
{
	/// <summary>
	/// Text colour of a fan ranking row: the current user's row (its UserID) is
	/// highlighted.
	/// </summary>
	public class CommunityRankingItemTextColorConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is Guid userID && userID == Settings.UserGUID)
			{
				return (Color)Application.Current.Resources["ListCurrentUserTextColor"];
			}

			return (Color)Application.Current.Resources["ListTextColor"];
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}

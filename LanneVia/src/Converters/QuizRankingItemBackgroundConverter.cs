using System;
using System.Globalization;
using LanneVia.Helpers;
using Xamarin.Forms;

namespace LanneVia.Converters
{
	/// <summary>
	/// Background of a quiz ranking row: the current user's row (its UserID) is
	/// highlighted; other rows and sponsor rows get the content background.
	/// </summary>
	public class QuizRankingItemBackgroundConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is Guid id && id == Settings.UserGUID)
			{
				return (Color)Application.Current.Resources["ListCurrentUserBackgroundColor"];
			}

			return (Color)Application.Current.Resources["AppContentBackgroundColor"];
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}

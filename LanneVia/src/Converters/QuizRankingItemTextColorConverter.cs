/*
 * Colours a quiz ranking row's text by its UserID, so the current user's row stands out the same
 * way its background does.
 */
using System;
using System.Globalization;
using LanneVia.Helpers;
using Xamarin.Forms;

namespace LanneVia.Converters
{
	/// <summary>
	/// Text colour of a quiz ranking row, matching QuizRankingItemBackgroundConverter.
	/// </summary>
	public class QuizRankingItemTextColorConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Null or any value that is not a Guid falls through to ListTextColor.
			if (value is Guid id && id == Settings.UserGUID)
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

/*
 * Picks a comment's background color by comparing the bound value's string form with the current
 * user's GUID from Settings. A match returns the current-user highlight resource, and anything
 * else, including null or empty, returns the default content background; conversion is one way
 * only.
 */
using LanneVia.Data;
using LanneVia.Helpers;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace LanneVia.Converters
{
	public class CommentBackgroundColorConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null)
			{
				return (Color)Application.Current.Resources["AppContentBackgroundColor"];
			}

			if (string.IsNullOrEmpty(value.ToString()))
			{
				return (Color)Application.Current.Resources["AppContentBackgroundColor"];
			}

			// Matches only when the value's text is exactly the GUID's default string form, so a
			// bound Guid or an identically formatted string works, while different casing or
			// braces fall through to the default color.
			if (value.ToString() == Settings.UserGUID.ToString())
			{
				return (Color)Application.Current.Resources["CommentPageBackgroundCurrentUser"];
			}
			else
			{
				return (Color)Application.Current.Resources["AppContentBackgroundColor"];
            }
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}

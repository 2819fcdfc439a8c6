using System;
using System.Globalization;
using Xamarin.Forms;

namespace LanneVia.Converters
{
	/// <summary>
	/// Rank column of a quiz ranking row: a rank number as "3.", no rank (0 or less)
	/// as "-"; a text (a sponsor row's HeaderEndText) is shown as it is.
	/// </summary>
	public class QuizRankingItemRankConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is int rank)
			{
				return rank > 0 ? rank + "." : "-";
			}

			return value?.ToString() ?? string.Empty;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}

using System;
using System.Globalization;
using Xamarin.Forms;

namespace LanneVia.Converters
{
	/// <summary>
	/// Points as text, in the form of UserRanking.DisplayScore: "1 Punkt", otherwise
	/// "n Punkte".
	/// </summary>
	public class QuizRankingItemScoreConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			int points = value == null ? 0 : System.Convert.ToInt32(value);
			return points == 1 ? "1 Punkt" : points + " Punkte";
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}

using System;
using System.Globalization;
using LanneVia.Data;
using Xamarin.Forms;

namespace LanneVia.Converters
{
	/// <summary>
	/// Colour of a quiz round's status by ScoreEvaluation; the colour is the one
	/// QuizRounds.StatusColor gives.
	/// </summary>
	public class QuizRankingStatusColorConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return Color.FromHex(new QuizRounds { ScoreEvaluation = value as string }.StatusColor);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}

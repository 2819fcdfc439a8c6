using System;
using System.Globalization;
using Xamarin.Forms;

namespace LanneVia.Converters
{
	/// <summary>
	/// Heading of the correct answer in the quiz ticker: final or, while the question
	/// is still open, provisional.
	/// </summary>
	public class QuizRankingTickerAnswerStatusConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value is bool b && b ? "Richtige Antwort:" : "Vorläufig richtige Antwort:";
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}

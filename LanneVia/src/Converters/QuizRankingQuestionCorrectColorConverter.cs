using System;
using System.Globalization;
using Xamarin.Forms;

namespace LanneVia.Converters
{
	/// <summary>
	/// Colour of the points of a quiz question: green for a correct answer, red for
	/// a wrong one (the colours of the answer texts beside it).
	/// </summary>
	public class QuizRankingQuestionCorrectColorConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value is bool b && b ? Color.FromHex("#179B22") : Color.FromHex("#CE4C38");
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}

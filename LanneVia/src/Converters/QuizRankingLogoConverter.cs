using System;
using System.Globalization;
using Xamarin.Forms;

namespace LanneVia.Converters
{
	/// <summary>
	/// Logo of a quiz round by NeedPromoCode: the pub quiz logo for rounds that need a
	/// promo code, the sofa quiz logo otherwise (as QuizRulesPage chooses them).
	/// </summary>
	public class QuizRankingLogoConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return ImageSource.FromFile(value is bool b && b ? "quizlogo.png" : "quizlogosofa_black.png");
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}

using System;
using System.Globalization;
using Xamarin.Forms;

namespace LanneVia.Converters
{
	/// <summary>
	/// Icon of an entry in a user's comment list by CommentType ("Answer",
	/// "AnswerOnAnswer", "Comment", "CommentOnAnswer"): the theme's answer icon for answers, its
	/// comment icon otherwise.
	/// </summary>
	public class UserProfileCommentTypeImageConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			string key = value is string commentType && commentType.StartsWith("Answer") ? "NewsAnswerIcon" : "NewsCommentIcon";
			return ImageSource.FromFile((string)Application.Current.Resources[key]);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}

using System;
using System.Globalization;
using Xamarin.Forms;

namespace LanneVia.Converters
{
	/// <summary>
	/// Width of the indent column of a comment: a reply (ParentCommentID set) is indented,
	/// a root comment (null) is not.
	/// </summary>
	public class CommentIndentConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is Guid parentCommentID && parentCommentID != Guid.Empty)
			{
				return new GridLength(ReplyIndent);
			}

			return new GridLength(0);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		private const double ReplyIndent = 40;
	}
}

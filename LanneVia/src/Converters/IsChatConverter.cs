using System;
using System.Globalization;
using Xamarin.Forms;

namespace LanneVia.Converters
{
	/// <summary>
	/// True for the chat question types ("Group-Chat", "Support-Chat"), matched like the
	/// data layer does, by "Chat" in the QuestionType.
	/// </summary>
	public class IsChatConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value is string questionType && questionType.Contains("Chat");
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}

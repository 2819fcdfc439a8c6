using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace LanneVia.Converters
{
	/// <summary>
	/// Turns a text into spans in which every web address (http or https) is a link: coloured,
	/// underlined and opened in the browser when tapped. All other text stays plain; null gives
	/// an empty text.
	/// </summary>
	public class LinkLabelConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var formattedString = new FormattedString();
			string text = value as string ?? string.Empty;

			int processedLength = 0;
			foreach (Match m in Regex.Matches(text, @"https?://[^\s<>""]+"))
			{
				formattedString.Spans.Add(new Span { Text = text.Substring(processedLength, m.Index - processedLength) });
				formattedString.Spans.Add(CreateLinkSpan(m.Value));
				processedLength = m.Index + m.Length;
			}

			formattedString.Spans.Add(new Span { Text = text.Substring(processedLength) });

			return formattedString;
		}

		Span CreateLinkSpan(string url)
		{
			var span = new Span
			{
				Text = url,
				TextColor = (Color)Application.Current.Resources["LinkColor"],
				TextDecorations = TextDecorations.Underline
			};

			var tap = new TapGestureRecognizer();
			tap.Tapped += async (s, e) => await Xamarin.Essentials.Browser.OpenAsync(new Uri(url));
			span.GestureRecognizers.Add(tap);

			return span;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}

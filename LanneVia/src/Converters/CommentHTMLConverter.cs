/*
 * Turns comment text containing <b>…</b> markup into a FormattedString for display. ProcessString
 * cuts the raw text into an ordered list of plain and bold sections, and Convert maps each one
 * through CreateSpan into a Span. Every span gets the comments text color; bold sections are also
 * bolded and switch to the link color when their text equals "@" plus the current user's display
 * name. Conversion is one way only.
 */
using LanneVia.Helpers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace LanneVia.Converters
{
	public class CommentHTMLConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var formattedString = new FormattedString();

			// The value must be a string; a null value reaches Regex.Matches, which throws on null
			// input.
			foreach (StringSection section in ProcessString((string)value))
			{
				formattedString.Spans.Add(CreateSpan(section));
			}

			return formattedString;
		}

		Span CreateSpan(StringSection section)
		{
			Span span = new Span
			{
				Text = section.Text,
				TextColor = (Color)Application.Current.Resources["CommentsPageTextColor"]
			};

			if (section.IsBold)
			{
				// The comparison runs on the tag-stripped text and is case-sensitive, so only an
				// exact "@Name" mention is colored.
				if (section.Text == "@" + Settings.CurrentUser.DisplayName)
				{
					span.TextColor = (Color)Application.Current.Resources["LinkColor"];
				}

				span.FontAttributes = FontAttributes.Bold;
			}

			return span;
		}

		public IList<StringSection> ProcessString(string rawText)
		{
			// The lazy pattern pairs each <b> with the nearest following </b>, and Singleline lets
			// a bold run cross line breaks; for example "Hi <b>@Ann</b>!" yields "Hi ", bold
			// "@Ann", then "!".
			MatchCollection matches = Regex.Matches(rawText, "(<b>.*?</b>)", RegexOptions.Singleline);

			List<StringSection> list = new List<StringSection>();

			int processedLength = 0;
			foreach (Match m in matches)
			{
				try
				{
					// First plain text section
					list.Add(new StringSection { Text = rawText.Substring(processedLength, m.Index - processedLength) });

					// Moves the cursor past the whole match, tags included, so the next plain
					// slice starts right after the closing tag.
					processedLength = m.Index + m.Length;

					// Bold section
					var span = new StringSection
					{
						IsBold = m.Value.StartsWith("<b>"),
						Text = Regex.Replace(m.Value, "<.*?>", string.Empty)
					};

					list.Add(span);
				}
				catch { }
			}

			// And finally, we add the plain text, if any, after the last bold section
			list.Add(new StringSection { Text = rawText.Substring(processedLength) });

			return list;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		public class StringSection
		{
			public string Text { get; set; }
			public string Link { get; set; }
			public bool IsBold { get; set; }
		}
	}
}

/*
 * Turns news text into a Xamarin.Forms FormattedString in which text wrapped in <u>...</u> becomes
 * underlined and all other text stays plain. Convert passes the raw string to ProcessString, which
 * splits it into ordered sections, then builds one bold span per section through CreateSpan. The
 * textColor field is shared by all spans: a Color given as the converter parameter overwrites it,
 * and that colour stays in effect for later conversions on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using LanneVia.Helpers;
using Xamarin.Forms;

namespace LanneVia.Converters
{
    public class NewsHTMLConverter : IValueConverter
    {
        /// <summary>
        /// White by default, until a parameter sets a different colour.
        /// </summary>
        private Color textColor = new Color(1, 1, 1);

        public class StringSection
        {
            public string Text { get; set; }
            public string Link { get; set; }
            public bool HasUnderline { get; set; }    
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter != null)
            {
                // The parameter must be a Color or the cast throws. The new colour is kept for
                // later calls.
                textColor = (Color)parameter;
            }
            
            var result = new FormattedString();

            var sections = ProcessString((string)value);

            foreach (var section in sections)
            {
                result.Spans.Add(CreateSpan(section));
            }

            return result;
        }

        private Span CreateSpan(StringSection section)
        {
            var result = new Span()
            {
                Text = section.Text,
                TextColor = textColor,
                FontAttributes = FontAttributes.Bold
            };

            if (section.HasUnderline)
            {
                result.TextDecorations = TextDecorations.Underline;
            }

            return result;
        }

        public IList<StringSection> ProcessString(string rawText)
        {
            // The lazy match keeps "<u>a</u> x <u>b</u>" as two matches instead of one that spans
            // both. Singleline lets underlined text cross line breaks.
            const string pattern = @"(<u>.*?</u>)";
            var tokensMatches = Regex.Matches(rawText, pattern, RegexOptions.Singleline);

            var sections = new List<StringSection>();

            int previousPos = 0;
            
            foreach (Match part in tokensMatches)
            {
                try
                {
                    // EX: <u> Underline </u> --> Which keeps the spaces and then removes the tags
                    sections.Add(new StringSection {Text = rawText.Substring(previousPos, part.Index - previousPos)});
                    // Moving past the match makes the next plain section start after the closing
                    // tag.
                    previousPos = part.Index + part.Length;
                    var newSection = new StringSection
                    {
                        HasUnderline = part.Value.StartsWith("<u>"),
                        Text = Regex.Replace(part.Value, @"<.*?>", String.Empty)};

                    sections.Add(newSection);
                }
                catch
                {
                    // ignored
                }
            }

            // This adds the text after the last match, or the whole string when nothing matched.
            // For example, "A <u>B</u> C" gives "A ", then "B" underlined, then " C". Empty
            // sections can occur, such as when the text starts with a tag.
            sections.Add(new StringSection { Text = rawText.Substring(previousPos) });

            return sections;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

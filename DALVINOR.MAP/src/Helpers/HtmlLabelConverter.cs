using System;
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace DALVINOR.MAP.Helpers
{
    /// <summary>
    /// Turns a message's HTML into label text: bold, italic and link runs become spans, line
    /// breaks, paragraphs and list items become new lines, other tags are dropped and entities
    /// are decoded. E.g. "Hi &lt;b&gt;all&lt;/b&gt;&lt;br&gt;Bye" gives "Hi ", a bold "all", then "\nBye".
    /// </summary>
    public class HtmlLabelConverter : IValueConverter
    {
        private static readonly Regex TagRegex = new Regex("(<[^>]*>)", RegexOptions.None, Constants.RegexTimeout);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var formattedString = new FormattedString();
            var bold = 0;
            var italic = 0;
            var link = 0;

            foreach (var part in TagRegex.Split(value?.ToString() ?? string.Empty))
            {
                var text = part;
                if (part.StartsWith("<"))
                {
                    var closing = part.StartsWith("</");
                    var step = closing ? -1 : 1;
                    text = string.Empty;
                    switch (part.Trim('<', '>', '/', ' ').Split(' ')[0].ToLowerInvariant())
                    {
                        case "b":
                        case "strong":
                            bold += step;
                            break;
                        case "i":
                        case "em":
                            italic += step;
                            break;
                        case "a":
                            link += step;
                            break;
                        case "br":
                            text = "\n";
                            break;
                        case "p":
                        case "div":
                            text = closing ? "\n" : string.Empty;
                            break;
                        case "li":
                            text = closing ? string.Empty : "\n\u2022 ";
                            break;
                    }
                }

                if (text.Length == 0)
                {
                    continue;
                }

                formattedString.Spans.Add(new Span
                {
                    Text = WebUtility.HtmlDecode(text),
                    FontAttributes = (bold > 0 ? FontAttributes.Bold : FontAttributes.None) | (italic > 0 ? FontAttributes.Italic : FontAttributes.None),
                    TextDecorations = link > 0 ? TextDecorations.Underline : TextDecorations.None
                });
            }

            return formattedString;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

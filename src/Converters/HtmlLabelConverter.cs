/*
 * Walks the tag matches from left to right. The text between tags becomes spans styled by running
 * counters for bold, italic and underline, and line breaks become newline spans.
 */
using System;
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace Victoria.DelegateApp.Portable
{
    /// <summary>
    /// Turns a post's simple HTML into a FormattedString: b/strong bold, i/em italic, u underlined,
    /// br and paragraph ends as line breaks, other tags left out, entities decoded. Plain text
    /// gives one span.
    /// </summary>
    public class HtmlLabelConverter : ValueConverterBase
    {
        /// <summary>
        /// Group 1 holds a leading slash for a closing tag, group 2 the name and group 3 a trailing
        /// slash for a self-closing tag. Attributes are skipped, so a self-closing br gives the
        /// name br with "/" in group 3.
        /// </summary>
        private static readonly Regex TagRegex = new Regex(@"<\s*(/?)\s*([a-zA-Z0-9]+)[^>]*?(/?)\s*>", RegexOptions.Compiled);

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var formatted = new FormattedString();
            var html = value as string;
            if (string.IsNullOrEmpty(html))
            {
                return formatted;
            }

            // Counters rather than flags keep nesting right. When one bold element sits inside
            // another, bold goes 1, 2, then back to 1 after the inner one closes, so the text
            // after it stays bold.
            int bold = 0, italic = 0, underline = 0;
            int position = 0;

            foreach (Match match in TagRegex.Matches(html))
            {
                // Text before a tag takes the styles in force before that tag changes them.
                AddSpan(formatted, html.Substring(position, match.Index - position), bold, italic, underline);
                position = match.Index + match.Length;

                var isClosing = match.Groups[1].Value == "/";
                // An opening tag adds 1, a closing tag subtracts 1 and a self-closing tag changes
                // nothing, so a self-closing b leaves bold as it was.
                var delta = isClosing ? -1 : (match.Groups[3].Value == "/" ? 0 : 1);
                switch (match.Groups[2].Value.ToLowerInvariant())
                {
                    case "b":
                    case "strong":
                        // Clamping at zero keeps a stray closing tag from cancelling a later
                        // opening one: after a lone closing b, the next opening b still makes the
                        // following text bold.
                        bold = Math.Max(0, bold + delta);
                        break;
                    case "i":
                    case "em":
                        italic = Math.Max(0, italic + delta);
                        break;
                    case "u":
                        underline = Math.Max(0, underline + delta);
                        break;
                    case "br":
                        AddSpan(formatted, Environment.NewLine, 0, 0, 0, decode: false);
                        break;
                    case "p":
                    case "div":
                    case "li":
                        // Only the closing tag of a block ends a line; its opening tag adds
                        // nothing.
                        if (isClosing)
                        {
                            AddSpan(formatted, Environment.NewLine, 0, 0, 0, decode: false);
                        }
                        break;
                }
            }
            // Adds the text after the last tag, or the whole text when there are no tags.
            AddSpan(formatted, html.Substring(position), bold, italic, underline);

            return formatted;
        }

        private static void AddSpan(FormattedString formatted, string text, int bold, int italic, int underline, bool decode = true)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            var attributes = FontAttributes.None;
            if (bold > 0)
            {
                attributes |= FontAttributes.Bold;
            }
            if (italic > 0)
            {
                attributes |= FontAttributes.Italic;
            }

            // Entities are decoded in text pieces, so &amp; shows as &; the newline spans are
            // added as they are.
            var span = new Span { Text = decode ? WebUtility.HtmlDecode(text) : text };
            if (attributes != FontAttributes.None)
            {
                span.FontAttributes = attributes;
            }
            if (underline > 0)
            {
                span.TextDecorations = TextDecorations.Underline;
            }
            formatted.Spans.Add(span);
        }
    }
}

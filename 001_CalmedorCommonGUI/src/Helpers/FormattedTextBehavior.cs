/*
 * Turns a string with simple tag markup into the inline content of a TextBlock through an attached
 * property. Setting the property runs OnPropertyChanged, which replaces the block's inlines with
 * the result of ConvertToInline. ConvertToInline uses GetTagLikeArray to split text into plain
 * runs and balanced tag elements, each located by TryGetTagLike, then recurses into each element's
 * inner text and wraps it as bold, semibold, italic, underlined, a line break or a Style taken
 * from resources.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Calmedor.Common.GUI.Helpers
{
    public abstract class FormattedTextBehavior
    {
        /// <summary>
        /// The default is an empty string, and the change callback casts the target to TextBlock,
        /// so the property is meant for TextBlock elements.
        /// </summary>
        public static readonly DependencyProperty FormattedTextProperty = DependencyProperty.RegisterAttached("FormattedText", typeof(string), typeof(FormattedTextBehavior), new UIPropertyMetadata("", new PropertyChangedCallback(OnPropertyChanged)));

        public static string GetFormattedText(DependencyObject element)
        {
            return (string)element.GetValue(FormattedTextProperty);
        }

        public static void SetFormattedText(DependencyObject element, string value)
        {
            element.SetValue(FormattedTextProperty, value);
        }

        private static Inline ConvertToInline(string text, FrameworkElement element)
        {
            string[] parts = GetTagLikeArray(text);
            // Several parts become a Span of their converted parts; empty or null text yields no
            // parts, so it also becomes an empty Span.
            if (parts.Length != 1)
            {
                Span span = new Span();
                for (int i = 0; i < parts.Length; i++)
                {
                    span.Inlines.Add(ConvertToInline(parts[i], element));
                }
                return span;
            }

            string source = parts[0];
            string tag;
            int start;
            int end;
            if (!TryGetTagLike(source, out tag, out start, out end))
            {
                return new Run(source);
            }

            // Content lies between the opening tag and its closing tag, which is one character
            // longer; for "<b>hi</b>" the length is 9 - 1 - 3*2 = 2, giving "hi". Self-closing
            // tags have no content.
            string content = tag.Length == end - start
                ? null
                : source.Substring(tag.Length, source.Length - 1 - tag.Length * 2);
            // Lower-casing makes the names below case-insensitive, while the closing-tag search in
            // TryGetTagLike stays ordinal and case-sensitive.
            string name = tag.ToLower();

            switch (name)
            {
                case "<b>":
                case "<strong>":
                    return new Bold(ConvertToInline(content, element));
                case "<semibold>":
                    Inline semiBold = ConvertToInline(content, element);
                    semiBold.FontWeight = FontWeights.SemiBold;
                    return semiBold;
                case "<italic>":
                case "<em>":
                    return new Italic(ConvertToInline(content, element));
                case "<u>":
                case "<underline>":
                    return new Underline(ConvertToInline(content, element));
                case "<br/>":
                    return new LineBreak();
            }

            // A tag such as "<!Key>" looks up a Style resource named "!key", lower-cased with the
            // exclamation mark kept, and applies it to the converted content; without a matching
            // Style the element stays literal text.
            if (name.StartsWith("<!"))
            {
                Style style = element.TryFindResource(name.Substring(1, name.Length - 2)) as Style;
                if (style != null)
                {
                    Inline styled = ConvertToInline(content, element);
                    styled.Style = style;
                    return styled;
                }
            }
            return new Run(source);
        }

        private static bool TryGetTagLike(string text, out string tag, out int start, out int end)
        {
            tag = null;
            end = -1;
            start = text.IndexOf("<", StringComparison.Ordinal);
            if (start < 0)
            {
                return false;
            }
            int close = text.IndexOf(">", start, StringComparison.Ordinal);
            if (close < 0)
            {
                return false;
            }

            tag = text.Substring(start, close - start + 1);
            // A self-closing tag ends right after itself.
            if (tag.EndsWith("/>"))
            {
                end = start + tag.Length;
                return true;
            }

            string closingTag = tag.Insert(1, "/");
            // Counts nested copies of the same tag so the matching closer is found; for
            // "<b>a<b>c</b></b>" depth goes 1, 2, 1, 0 and end becomes 16.
            int depth = 0;
            int position = 0;
            do
            {
                int open = text.IndexOf(tag, position, StringComparison.Ordinal);
                int closing = text.IndexOf(closingTag, position, StringComparison.Ordinal);
                if (open >= 0 && open < closing)
                {
                    depth++;
                    position = open + tag.Length;
                }
                else
                {
                    // A closer with no pending opener, or no closer at all, means the tag is
                    // unbalanced, and callers then treat the text as plain.
                    if (closing < 0 || depth <= 0)
                    {
                        return false;
                    }
                    depth--;
                    position = closing + closingTag.Length;
                }
            }
            while (depth > 0);

            end = position;
            return true;
        }

        private static string[] GetTagLikeArray(string text)
        {
            List<string> list = new List<string>();
            // Each pass peels off any leading plain text and one complete tag element; text with
            // no further balanced tag is added whole.
            while (!string.IsNullOrEmpty(text))
            {
                string tag;
                int start;
                int end;
                if (!TryGetTagLike(text, out tag, out start, out end))
                {
                    list.Add(text);
                    text = null;
                    continue;
                }
                if (start > 0)
                {
                    list.Add(text.Substring(0, start));
                }
                list.Add(text.Substring(start, end - start));
                text = text.Substring(end);
            }
            return list.ToArray();
        }

        private static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Old and new values are compared as object references.
            if (e.OldValue == e.NewValue)
            {
                return;
            }
            string text = (string)e.NewValue;
            TextBlock textBlock = (TextBlock)d;
            // Existing inlines are discarded so the block shows only the newly converted markup.
            if (textBlock.Inlines.Count > 0)
            {
                textBlock.Inlines.Clear();
            }
            textBlock.Inlines.Add(ConvertToInline(text, textBlock));
        }
    }
}

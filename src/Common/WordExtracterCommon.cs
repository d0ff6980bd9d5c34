/*
 * Splits text into tokens in two ways. One splits on every non-word character, keeps punctuation
 * as tokens of its own and drops whitespace. The other splits on the space character only. Both
 * build a new list.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace CalvaTo.FileParsers.Common
{
    public static class WordExtracterCommon
    {
        /// <summary>
        /// \W matches one character that is not a letter, digit or underscore, so every match has
        /// length one.
        /// </summary>
        private static readonly Regex FindSymbolNumberRegex = new Regex(@"\W");

        public static List<string> ExtractWordsBySymbols(this string text)
        {
            List<string> result = new List<string>();
            var matches = FindSymbolNumberRegex.Matches(text);
            int start = 0;
            foreach (Match match in matches)
            {
                // Whitespace is dropped as a separator.
                if (string.IsNullOrWhiteSpace(match.Value))
                {
                    // Adjacent separators leave nothing between them, so no empty token is added.
                    // Example: "a, b" gives "a", then "," (the comma at 1), the space at 2 adds
                    // nothing, and the tail adds "b".
                    if (match.Index - start != 0)
                    {
                        result.Add(text.Substring(start, match.Index - start));
                    }

                    start = match.Index + match.Length;
                }
                else
                {
                    if (match.Index - start != 0)
                    {
                        result.Add(text.Substring(start, match.Index - start));
                    }
                    result.Add(match.Value);

                    start = match.Index + match.Length;
                }
            }
            // Text after the last match is the last word. Example: for "ab,cd" the result is "ab",
            // "," and "cd".
            if (start < text.Length)
                result.Add(text.Substring(start));
            return result;
        }

        public static List<string> ExtractWordsByWhiteSpace(this string text)
        {
            List<string> result = new List<string>();
            // Only ' ' splits. Tabs and newlines stay inside tokens, while empty pieces from
            // repeated spaces, as in "a  b", are dropped.
            var tokens = text.Split(' ');
            foreach (var token in tokens)
            {
                if (!string.IsNullOrWhiteSpace(token))
                    result.Add(token);
            }
            return result;
        }
    }
}

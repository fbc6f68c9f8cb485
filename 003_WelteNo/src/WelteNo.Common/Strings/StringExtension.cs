/*
 * String helpers that parse "key<sep>value" lines into dictionaries, split with quote awareness by
 * delegating to QuotedSplit, test a string against several suffixes, and replace one character by
 * position. Overloads without a line separator split lines on the individual characters of
 * Environment.NewLine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using WelteNo.Common.Strings;

namespace WelteNo.Common.Strings
{
    public static class StringExtension
    {
        /// <summary>
        /// Splits on any single line-separator character and drops empty pieces, so "\r\n" leaves
        /// no blank entries; each piece is cut at its first key separator and both halves are
        /// trimmed. Pieces whose separator is first, last or absent are skipped: with '=' and
        /// "a=1\nb=\n=c" only "a" → "1" is kept. A repeated key makes Dictionary.Add throw, and
        /// null input gives an empty dictionary.
        /// </summary>
        public static Dictionary<string, string> ToDictionary(this string str, char[] lineSeparator, char[] keySeparator)
        {
            var d = new Dictionary<string, string>();
            if (str == null) { return d; }
            foreach (var p in str.Split(lineSeparator, StringSplitOptions.RemoveEmptyEntries))
            {
                var ix = p.IndexOfAny(keySeparator);
                if (ix > 0 && ix < p.Length - 1)
                    d.Add(p.Substring(0, ix).Trim(), p.Substring(ix + 1).Trim());
            }
            return d;
        }

        /// <summary>
        /// Parses the same way as ToDictionary; the values are still the trimmed strings, only
        /// typed as object.
        /// </summary>
        public static Dictionary<string, object> ToObjectDictionary(this string str, char[] lineSeparator, char[] keySeparator)
        {
            var d = new Dictionary<string, object>();
            if (str == null) { return d; }
            foreach (var p in str.Split(lineSeparator, StringSplitOptions.RemoveEmptyEntries))
            {
                var ix = p.IndexOfAny(keySeparator);
                if (ix > 0 && ix < p.Length - 1)
                    d.Add(p.Substring(0, ix).Trim(), p.Substring(ix + 1).Trim());
            }
            return d;
        }

        /// <summary>
        /// Each call creates a new QuotedSplit, so its default trimming and empty-item removal
        /// apply and no state is shared between calls.
        /// </summary>
        public static IEnumerable<string> QuotedSplit(this string str, char delimiter, char quotationMark)
        {
            var splitter = new QuotedSplit();
            return splitter.Split(str, delimiter, quotationMark);
        }

        public static IEnumerable<string> QuotedSplit(this string str, char[] delimiter, char[] quotationMark)
        {
            var splitter = new QuotedSplit();
            return splitter.Split(str, delimiter, quotationMark);
        }

        /// <summary>
        /// Uses ';' as the delimiter and either quote character. For example, "x; 'a;b' ;y" yields
        /// "x", "a;b", "y", and an unclosed quote throws.
        /// </summary>
        public static IEnumerable<string> QuotedSplit(this string str)
        {
            var splitter = new QuotedSplit();
            return splitter.Split(str, new char[] { ';' },new char[] { '\'', '"' } );
        }

        public static Dictionary<string, string> ToDictionary(this string str, char[] keySeparator)
        {
            return str.ToDictionary(Environment.NewLine.ToCharArray(), keySeparator);
        }

        public static Dictionary<string, string> ToDictionary(this string str, char keySeparator)
        {
            return str.ToDictionary(Environment.NewLine.ToCharArray(), new[] { keySeparator });
        }

        public static Dictionary<string, object> ToObjectDictionary(this string str, char keySeparator)
        {
            return str.ToObjectDictionary(Environment.NewLine.ToCharArray(), new[] { keySeparator });
        }

        public static bool EndsWith(this string str, string[] values)
        {
            return str.EndsWith(values, StringComparison.Ordinal);
        }
        /// <summary>
        /// Returns true at the first matching suffix; an empty array gives false.
        /// </summary>
        public static bool EndsWith(this string str, string[] values, StringComparison comparisonType)
        {
            if (str == null)
            {
                throw new ArgumentNullException(nameof(str));
            }
            if (values == null)
            {
                throw new ArgumentNullException(nameof(values));
            }

            foreach (string value in values)
            {
                if (str.EndsWith(value, comparisonType))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds a copy with the character at index swapped, e.g. ("abc", 1, 'X') gives "aXc". An
        /// empty string always throws because no index is in range.
        /// </summary>
        public static string Replace(this string str, int index, char value)
        {
            if (str == null)
            {
                throw new ArgumentNullException(nameof(str));
            }
            if (index < 0 || index >= str.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }
            StringBuilder sb = new StringBuilder();
            if (index != 0)
            {
                sb.Append(str.Substring(0, index));
            }
            sb.Append(value);
            if (index != str.Length - 1)
            {
                sb.Append(str.Substring(index + 1)); ;
            }
            return sb.ToString();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace WelteNo.Common.Strings
{
    /// <summary>
    /// Gives a regex-like splitting string feature.
    /// </summary>
    internal class QuotedSplit
    {
        /// <summary>
        /// Gets or sets whether it trims each string.
        /// </summary>
        public bool IsTrimWhitespace { get; set; }

        /// <summary>
        /// Gets or sets whether it removes empty strings.
        /// </summary>
        public bool IsRemoveEmptyItems { get; set; }

        /// <summary>
        /// Initialize a new instance of the QuotedSplit class.
        /// </summary>
        public QuotedSplit()
        {
            // Both are on by default, so " a ; b " gives ["a", "b"].
            this.IsTrimWhitespace = true;
            this.IsRemoveEmptyItems = true;
        }

        /// <summary>
        /// Splits the source string.
        /// </summary>
        /// <param name="sourceString">the source string to split.</param>
        /// <param name="delimiter">the delimiters to be used to split the source string.</param>
        /// <param name="quotationMark">the characters that are regarded as quotation mark.</param>
        /// <returns>the split strings.</returns>
        public IEnumerable<string> Split(string sourceString, char[] delimiter, char[] quotationMark)
        {
            // Null or empty input returns an empty array before the other arguments are validated,
            // so a null delimiter is not reported for it.
            if (string.IsNullOrEmpty(sourceString)) { return new string[0]; }
            if (delimiter == null) { throw new ArgumentNullException(nameof(delimiter)); }
            if (delimiter.Length == 0) { throw new ArgumentException("delimiter must contain at least one character."); }
            if (quotationMark == null) { throw new ArgumentNullException(nameof(quotationMark)); }
            if (quotationMark.Length == 0) { throw new ArgumentException("quotationMark must contain at least one character."); }
            
            // The per-call state lives in fields, so one instance must not run two Split calls at
            // once.
            this.delimiter = delimiter;
            this.quotationMark = quotationMark;
            this.list = new List<string>();
            this.sb = new StringBuilder();

            try
            {
                this.state = State.NoStringYet;

                foreach (var c in sourceString)
                {
                    switch (this.state)
                    {
                        case State.NoStringYet:
                            this.NoStringYet(c);
                            break;

                        case State.WaitQuotation:
                            this.WaitQuotation(c);
                            break;

                        case State.AfterQuotation:
                            this.AfterQuotation(c);
                            break;

                        case State.BuildString:
                            this.BuildString(c);
                            break;

                        default:
                            break;
                    }
                }

                // the string is unclosed by quotation mark.
                if (this.state == State.WaitQuotation)
                {
                    // A quote that is opened and never closed throws instead of returning the
                    // partial text.
                    throw new Exception("The input string has invalid format. Could not find closing quotation mark.");
                }

                // Adds the last item, which has no delimiter after it.
                if (this.sb.Length > 0)
                {
                    this.AddString();
                }
            }
            finally
            {
                // Releases the references held for this call, even when a format error is thrown.
                this.sb = null;
                this.delimiter = null;
                this.quotationMark = null;
            }

            // The result is a fully built array, so format errors surface at the Split call, not
            // during enumeration.
            var ret = this.list.ToArray();
            this.list = null;

            return ret;
        }

        /// <summary>
        /// Splits the source string.
        /// </summary>
        /// <param name="sourceString">the source string to split.</param>
        /// <param name="delimiter">the delimiter to be used to split the source string.</param>
        /// <param name="quotationMark">the character that are regarded as quotation mark.</param>
        /// <returns>the split strings.</returns>
        public IEnumerable<string> Split(string sourceString, char delimiter, char quotationMark)
        {
            return this.Split(sourceString, new[] { delimiter }, new[] { quotationMark });
        }

        /// <summary>
        /// Adds a non-quoted string to the string list.
        /// </summary>
        /// <param name="noTrim">Whether trimming string.</param>
        private void AddString(bool noTrim = false)
        {
            var str = this.sb.ToString();
            if (this.IsTrimWhitespace && !noTrim)
            {
                str = str.Trim();
            }
            if (this.IsRemoveEmptyItems && string.IsNullOrEmpty(str))
            {
                // Items that are empty after optional trimming are discarded, including an empty
                // quoted item such as ''.
                this.sb.Length = 0;
                return;
            }
            this.list.Add(str);
            this.sb.Length = 0;
        }

        /// <summary>
        /// After a closing quote, only spaces may follow until the next delimiter, so "'a' b"
        /// throws. The quoted text is added untrimmed, so "' a '; b" gives [" a ", "b"].
        /// </summary>
        private void AfterQuotation(char c)
        {
            if (this.IsDelimiter(c))
            {
                this.AddString(noTrim: true);
                this.state = State.NoStringYet;
            }
            else if (this.IsWhitespace(c))
            {
                return;
            }
            else
            {
                throw new Exception("The input string has invalid format. No chars are allowed after closing quotation mark.");
            }
        }

        private void BuildString(char c)
        {
            if (this.IsDelimiter(c))
            {
                this.AddString();
                this.state = State.NoStringYet;
            }
            else
            {
                this.sb.Append(c);
            }
        }

        private bool IsDelimiter(char c)
        {
            return this.delimiter.Contains(c);
        }

        private bool IsQuotationMark(char c)
        {
            return this.quotationMark.Contains(c);
        }

        private bool IsWhitespace(char c)
        {
            // Only the ASCII space counts here, so tabs are treated as content. Trim in AddString
            // still strips them at the ends.
            return c == ' ';
        }

        private void NoStringYet(char c)
        {
            if (this.IsWhitespace(c))
            {
                this.sb.Append(c);
            }
            else if (this.IsQuotationMark(c))
            {
                // For example, with ';' and '\'', "a; 'b; c' ;d" gives ["a", "b; c", "d"].
                this.sb.Length = 0; // discard whitespaces before the quotation mark.
                this.state = State.WaitQuotation;
                this.currentQuotationMark = c;
            }
            else if (this.IsDelimiter(c))
            {
                // ignore
            }
            else
            {
                this.sb.Append(c);
                this.state = State.BuildString;
            }
        }

        private void WaitQuotation(char c)
        {
            // Only the mark that opened the item closes it. Other marks are kept literally, so
            // 'say "hi"' gives say "hi". The opening mark itself cannot be escaped.
            if (c == this.currentQuotationMark)
            {
                this.state = State.AfterQuotation;
            }
            else
            {
                this.sb.Append(c);
            }
        }

        private enum State
        {
            NoStringYet, BuildString, WaitQuotation, AfterQuotation
        }

        private char[] delimiter;

        private char[] quotationMark;

        private StringBuilder sb;

        private List<string> list;

        private State state;

        private char currentQuotationMark;
    }
}

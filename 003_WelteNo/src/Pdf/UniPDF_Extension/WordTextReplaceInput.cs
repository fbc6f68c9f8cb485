using System.Activities;

using DocumentFormat.OpenXml.Packaging;

using FenmeBex.Activities.Common;

namespace WelteNo
{
    /// <summary>
    /// "Replaces the specified text pattern within a WORD document"
    /// </summary>
    public class WordTextReplaceInput : WFActionInput
    {
        /// <summary>
        /// Gets or sets the item URL.
        /// </summary>
        /// <value>
        /// The item URL.
        /// </value>
        public string ItemUrl
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the old value. This value has to be configured with MatchCase and FindOccurrence.
        /// </summary>
        /// <value>
        /// The old text.
        /// </value>
        public string ReplacePattern
        {
            // The value is used as a regular expression, not as literal text, so characters such
            // as dots or brackets keep their regex meaning.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the new value.
        /// </summary>
        /// <value>
        /// The new text.
        /// </value>
        public string ReplaceText
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [match case].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [match case]; otherwise, <c>false</c>.
        /// </value>
        public int MatchCase
        {
            // A value of 0 matches case-insensitively; any other value makes the match
            // case-sensitive.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the search mode.
        /// </summary>
        /// <value>The search mode.</value>
        public int SearchMode
        {
            // This value is cast to the replacement mode: 0 replaces every match, 1 only the first
            // and 2 only the last. Any other value leaves every match unchanged.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the input value format.
        /// </summary>
        /// <value>The input value format.</value>
        public int InputValueFormat
        {
            get;
            set;
        }
    }

}

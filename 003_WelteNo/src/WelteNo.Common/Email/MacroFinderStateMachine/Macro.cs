using System;

namespace WelteNo.Common.Email.MacroFinderStateMachine
{
    /// <summary>
    /// Class represents the named property. i.e. LetterNum in the text [LetterNum].
    /// Contains properties for determining the position of a named property in the text and its name.
    /// </summary>
    internal class Macro
    {
        /// <summary>
        /// Initializes a new instance of the Macro class.
        /// </summary>
        /// <param name="macroText">The macro text</param>
        /// <param name="index">The position of the first character of the field in the text</param>
        /// <param name="length">The length of a named property in the text</param>
        public Macro(string macroText, int index, int length)
        {
            // Setters are public, so these rules hold only at construction.
            if (string.IsNullOrEmpty(macroText))
                throw new ArgumentException("The macroText could not be num or empty.", "macroText");
            if (index < 0)
                throw new ArgumentOutOfRangeException("index", "The index could not be negative value.");
            if (length <= 0)
                throw new ArgumentOutOfRangeException("length", "The length could not be negative value");
            // Length counts the prefix and suffix too, so it must be larger: "[LetterNum]" has a
            // MacroText of 9 characters and a Length of 11.
            if (length <= macroText.Length)
                throw new ArgumentException("Macro text length must be less than macro position length.", "length");

            this.MacroText = macroText;
            this.Index = index;
            this.Length = length;
        }
        
        /// <summary>
        /// Gets or sets the position of the first character of the field in the text.
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Gets or sets the length of a named property in the text.
        /// </summary>
        public int Length { get; set; }

        /// <summary>
        /// Gets or sets the Macro text. i.e. LetterNum in the [LetterNum].
        /// </summary>
        public string MacroText { get; set; }
    }
}

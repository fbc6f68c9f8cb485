using System;

namespace WelteNo.Common.Email
{
    /// <summary>
    /// Finds the macros (%Name%) of a text, and replaces them.
    /// </summary>
    internal interface IMacroFinder
    {
        /// <summary>
        /// Calls isMacro with the name of each macro of the text.
        /// </summary>
        void Find(string text, Func<string, bool> isMacro);

        /// <summary>
        /// The text with each macro replaced by what getReplacement gives for its name; a macro whose replacement is
        /// its own name stays as it was.
        /// </summary>
        string FindAndReplace(string text, Func<string, string> getReplacement);
    }
}

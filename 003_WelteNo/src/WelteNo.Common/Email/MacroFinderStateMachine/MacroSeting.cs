/*
 * Holds the prefix and suffix that enclose a macro name. Both must be non-empty, since the states
 * compare the text against them character by character, starting from index 0.
 */
using System;

namespace WelteNo.Common.Email.MacroFinderStateMachine
{
    public class MacroSettings
    {
        public MacroSettings(string prefix, string suffix)
        {
            if (string.IsNullOrEmpty(prefix))
            {
                throw new ArgumentException("The prefix couldn't be null or empty.", "prefix");
            }

            if (string.IsNullOrEmpty(suffix))
            {
                throw new ArgumentException("message", "suffix");
            }

            Prefix = prefix;
            Suffix = suffix;
        }

        public string Prefix { get; private set; }
        public string Suffix { get; private set; }
    }
}

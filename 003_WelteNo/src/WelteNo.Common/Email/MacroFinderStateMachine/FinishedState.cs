/*
 * Ends the macro walk: it keeps the final text, reports no macro and that it is finished, and
 * returns itself from Next, so extra steps stay here.
 */
using System;

namespace WelteNo.Common.Email.MacroFinderStateMachine
{
    /// <summary>
    /// The end of the text: the walk is over.
    /// </summary>
    internal class FinishedState : IMacroFinderState
    {
        public FinishedState(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException("text");
            }

            Text = text;
        }

        public bool HasMacro
        {
            get { return false; }
        }

        /// <summary>
        /// No macro was read in this state, so reading or replacing one throws
        /// InvalidOperationException.
        /// </summary>
        public string GetMacro()
        {
            throw new InvalidOperationException();
        }

        public void ReplaceMacro(string newValue)
        {
            throw new InvalidOperationException();
        }

        public bool IsFinished
        {
            get { return true; }
        }

        public IMacroFinderState Next()
        {
            return this;
        }

        public string Text { get; private set; }
    }
}

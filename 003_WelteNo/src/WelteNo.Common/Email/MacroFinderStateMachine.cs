/*
 * Drives the macro state machine over a text. Starting from a RegularTextState at index 0, it
 * calls Next until a finished state comes back. Whenever the current state holds a complete macro,
 * it either reports the macro name or asks the callback for a replacement.
 */
using System;
using WelteNo.Common.Email.MacroFinderStateMachine;

namespace WelteNo.Common.Email
{
    internal class StateMachineMacroFinder : IMacroFinder
    {
        private readonly MacroSettings _macroSettings;

        public StateMachineMacroFinder(MacroSettings macroSettings)
        {
            if (macroSettings == null)
            {
                throw new ArgumentNullException("macroSettings");
            }

            _macroSettings = macroSettings;
        }

        public void Find(string text, Func<string, bool> isMacro)
        {
            if (text == null)
            {
                throw new ArgumentNullException("text");
            }

            if (isMacro == null)
            {
                throw new ArgumentNullException("isMacro");
            }

            var state = (IMacroFinderState) new RegularTextState(_macroSettings, text);
            while (!state.IsFinished)
            {
                if (state.HasMacro)
                {
                    // The callback's bool result is not used; every macro found is reported,
                    // duplicates included.
                    isMacro(state.GetMacro());
                }

                state = state.Next();
            }
        }

        public string FindAndReplace(string text, Func<string, string> getReplacement)
        {
            if (text == null)
            {
                throw new ArgumentNullException("text");
            }

            if (getReplacement == null)
            {
                throw new ArgumentNullException("getReplacement");
            }

            var state = (IMacroFinderState) new RegularTextState(_macroSettings, text);
            while (!state.IsFinished)
            {
                if (state.HasMacro)
                {
                    string replacement = getReplacement(state.GetMacro());
                    // The replacement takes effect in the following Next call, which rebuilds the
                    // text. Returning the macro name unchanged leaves the text as it was.
                    state.ReplaceMacro(replacement);
                }

                state = state.Next();
            }
            return state.Text;
        }
    }
}

/*
 * Matches the suffix after a macro name one character per Next. A full match yields
 * CompleteMacroState with the index just past the suffix. A mismatch, or the end of the text,
 * returns to IncompleteMacroState with the matched part of the suffix appended to the name, so
 * with suffix "}}" the text "{{a}b}}" gives the macro "a}b".
 */
using System;

namespace WelteNo.Common.Email.MacroFinderStateMachine
{
    internal class SuffixState : IndexedStateBase
    {
        private readonly int _suffixStartIndex;

        private readonly string _macroText;
        private readonly int _macroStartIndex;

        public SuffixState(MacroSettings macroSettings, string text, int index, string macroText, int macroStartIndex)
            : base(macroSettings, text, index)
        {
            if (macroText == null)
            {
                throw new ArgumentNullException("macroText");
            }

            _suffixStartIndex = index;

            _macroText = macroText;
            _macroStartIndex = macroStartIndex;
        }

        public override IMacroFinderState Next()
        {
            // Uses > rather than >= because a suffix that ends the text leaves _index at the text
            // length, and one more Next is needed to report the complete macro.
            if (_index > _text.Length)
            {
                return new FinishedState(Text);
            }

            int currSuffixIndex = _index - _suffixStartIndex;

            if (currSuffixIndex == MacroSettings.Suffix.Length)
            {
                return new CompleteMacroState(MacroSettings, _text, _index, _macroText, _macroStartIndex);
            }

            if (_index == _text.Length || MacroSettings.Suffix[currSuffixIndex] != _text[_index])
            {
                return
                    new IncompleteMacroState(MacroSettings, _text, _index,
                        _macroText + MacroSettings.Suffix.Substring(0, currSuffixIndex), _macroStartIndex);

            }

            _index++;
            return this;
        }
    }
}

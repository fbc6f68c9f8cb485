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
            if (_index > _text.Length)
            {
                return new FinishedState(Text);
            }

            int currPrefixIndex = _index - _suffixStartIndex;

            if (currPrefixIndex == MacroSettings.Suffix.Length)
            {
                return new CompleteMacroState(MacroSettings, _text, _index, _macroText, _macroStartIndex);
            }

            if (_index == _text.Length || MacroSettings.Suffix[currPrefixIndex] != _text[_index])
            {
                return
                    new IncompleteMacroState(MacroSettings, _text, _index,
                        _macroText + MacroSettings.Suffix.Substring(0, currPrefixIndex), _macroStartIndex);

            }

            _index++;
            return this;
        }
    }
}

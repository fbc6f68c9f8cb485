/*
 * Matches the prefix one character per Next, starting where RegularTextState saw its first
 * character. A full match hands off to IncompleteMacroState just after the prefix. A mismatch
 * returns to RegularTextState at the mismatching character, so with prefix "{{" the text "{a"
 * stays plain.
 */
namespace WelteNo.Common.Email.MacroFinderStateMachine
{
    internal class PrefixState : IndexedStateBase
    {
        private readonly int _startIndex;

        public PrefixState(MacroSettings macroSettings, string text, int index)
            : base(macroSettings, text, index)
        {
            _startIndex = _index;
        }

        public override IMacroFinderState Next()
        {
            if (_index >= _text.Length)
            {
                return new FinishedState(Text);
            }

            int currValueIndex = _index - _startIndex;

            if (currValueIndex == MacroSettings.Prefix.Length)
            {
                return new IncompleteMacroState(MacroSettings, _text, _index);
            }

            if (MacroSettings.Prefix[currValueIndex] != _text[_index])
            {
                return new RegularTextState(MacroSettings, _text, _index);
            }

            _index++;
            return this;
        }
    }
}

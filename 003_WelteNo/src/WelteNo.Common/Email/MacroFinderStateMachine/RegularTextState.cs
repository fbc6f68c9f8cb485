/*
 * Scans plain text one character per Next until the first prefix character appears, then hands off
 * to PrefixState at that same index. At the end of the text, it finishes with the text unchanged.
 */
namespace WelteNo.Common.Email.MacroFinderStateMachine
{
    internal class RegularTextState : IndexedStateBase
    {
        public RegularTextState(MacroSettings macroSettings, string text)
            : this(macroSettings, text, 0)
        {
        }

        public RegularTextState(MacroSettings macroSettings, string text, int index)
            : base(macroSettings, text, index)
        {
        }

        public override IMacroFinderState Next()
        {
            if (_index >= _text.Length)
            {
                return new FinishedState(Text);
            }

            if (_text[_index] == MacroSettings.Prefix[0])
            {
                return new PrefixState(MacroSettings, _text, _index);
            }

            _index++;
            return this;
        }
    }
}

/*
 * Collects the macro name one character per Next, starting right after the prefix. The first
 * suffix character hands off to SuffixState. If the text ends first, the unterminated macro is
 * dropped and the text stays unchanged.
 */
using System.Text;

namespace WelteNo.Common.Email.MacroFinderStateMachine
{
    internal class IncompleteMacroState : IndexedStateBase
    {
        private readonly StringBuilder _macroText = new StringBuilder();
        private readonly int _macroStartIndex;

        public IncompleteMacroState(MacroSettings macroSettings, string text, int index)
            : this(macroSettings, text, index, string.Empty, index)
        {
        }

        /// <summary>
        /// macroStartIndex is the index just after the prefix. SuffixState passes it back
        /// unchanged, together with the partly matched suffix, when a suffix match fails.
        /// </summary>
        public IncompleteMacroState(MacroSettings macroSettings, string text, int index, string macroText, int macroStartIndex)
            : base(macroSettings, text, index)
        {
            _macroStartIndex = macroStartIndex;
            _macroText.Append(macroText);
        }

        public override IMacroFinderState Next()
        {
            if (_index >= _text.Length)
            {
                return new FinishedState(Text);
            }

            char currChar = _text[_index];

            if (currChar == MacroSettings.Suffix[0])
            {
                return new SuffixState(MacroSettings, _text, _index, MacroText, MacroStartIndex);
            }

            // Tags inside a name are skipped, so "{{Letter<b>Num</b>}}" yields the macro
            // LetterNum. A replacement still covers the tags, because it spans from the prefix to
            // the suffix.
            if (currChar == '<')
            {
                return new IgnoreHtmlState(MacroSettings, _text, _index, this);
            }

            _macroText.Append(currChar);
            _index++;
            return this;
        }

        public string MacroText
        {
            get { return _macroText.ToString(); }
        }

        public int MacroStartIndex
        {
            get { return _macroStartIndex; }
        }
    }
}

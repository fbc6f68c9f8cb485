/*
 * Stands for a fully matched macro. It exposes the macro name and can record a replacement. On
 * Next it splices that replacement over the whole prefix, name and suffix span before regular
 * scanning resumes.
 */
using System;
using System.Text;

namespace WelteNo.Common.Email.MacroFinderStateMachine
{
    internal class CompleteMacroState : IndexedStateBase
    {
        private readonly string _macroText;
        private readonly int _macroStartIndex;
        private string _replacement;

        public CompleteMacroState(MacroSettings macroSettings, string text, int index, string macroText, int macroStartIndex)
            : base(macroSettings, text, index)
        {
            _macroText = macroText;
            _macroStartIndex = macroStartIndex;
        }

        public override bool HasMacro
        {
            get { return true; }
        }

        public override string GetMacro()
        {
            return _macroText;
        }

        public override IMacroFinderState Next()
        {
            string newText = Text;

            if (_replacement != null)
            {
                var stringBuilder = new StringBuilder();
                // _macroStartIndex is the first character after the prefix, so subtracting the
                // prefix length gives the prefix start. Take prefix "{{", suffix "}}" and the text
                // "Hi {{Name}}!": the span is 3..10 and _index is 11. Replacing with "Bob" yields
                // "Hi Bob!" with _index 6, just past the inserted text, so the replacement is not
                // scanned again.
                stringBuilder.Append(_text.Substring(0, _macroStartIndex - MacroSettings.Prefix.Length));
                stringBuilder.Append(_replacement);
                stringBuilder.Append(_text.Substring(_index));
                newText = stringBuilder.ToString();
                _index = _macroStartIndex - MacroSettings.Prefix.Length + _replacement.Length;
            }

            if (_index > _text.Length)
            {
                return new FinishedState(newText);
            }

            return new RegularTextState(MacroSettings, newText, _index);
        }

        public override void ReplaceMacro(string newValue)
        {
            if (newValue == null)
            {
                throw new ArgumentNullException("newValue");
            }

            if (GetMacro() != newValue)
            {
                _replacement = newValue;
            }
        }
    }
}

/*
 * Skips an HTML tag met inside a macro name by advancing until '>'. It then hands back the very
 * state that entered it, positioned just after the tag. Because that state is reused, the name it
 * has collected so far survives, and the tag characters never join the name.
 */
using System;

namespace WelteNo.Common.Email.MacroFinderStateMachine
{
    internal class IgnoreHtmlState : IndexedStateBase
    {
        private readonly IndexedStateBase _previousState;

        public IgnoreHtmlState(MacroSettings macroSettings, string text, int index, IndexedStateBase previousState)
            : base(macroSettings, text, index)
        {
            if (previousState == null)
            {
                throw new ArgumentNullException("previousState");
            }

            _previousState = previousState;
        }

        public override IMacroFinderState Next()
        {
            if (_index >= _text.Length)
            {
                return new FinishedState(Text);
            }

            if (_text[_index] == '>')
            {
                _previousState.Index = _index + 1;
                return _previousState;
            }

            _index++;
            return this;
        }
    }
}

/*
 * Common base for the scanning states: each holds the settings, the text and a current index. Its
 * Next either advances the index and returns itself, or returns a new state. By default a state
 * holds no macro and is not finished. GetMacro and ReplaceMacro throw InvalidOperationException
 * unless overridden, so the driver checks HasMacro first.
 */
using System;

namespace WelteNo.Common.Email.MacroFinderStateMachine
{
    internal abstract class IndexedStateBase : IMacroFinderState
    {
        private readonly MacroSettings _macroSettings;
        protected readonly string _text;
        protected int _index;

        protected IndexedStateBase(MacroSettings macroSettings, string text, int index)
        {
            if (macroSettings == null)
            {
                throw new ArgumentNullException("macroSettings");
            }

            if (text == null)
            {
                throw new ArgumentNullException("text");
            }

            if (index < 0)
            {
                throw new ArgumentOutOfRangeException("index");
            }

            _macroSettings = macroSettings;
            _text = text;
            _index = index;
        }

        public virtual bool HasMacro
        {
            get { return false; }
        }

        public virtual string GetMacro()
        {
            throw new InvalidOperationException();
        }

        public virtual void ReplaceMacro(string newValue)
        {
            throw new InvalidOperationException();
        }

        public virtual bool IsFinished
        {
            get { return false; }
        }

        public abstract IMacroFinderState Next();

        protected MacroSettings MacroSettings
        {
            get { return _macroSettings; }
        }

        /// <summary>
        /// Settable so that IgnoreHtmlState can move the state that entered it past the closing
        /// '&gt;'; negative values throw.
        /// </summary>
        public int Index
        {
            get { return _index; }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("value");
                }

                _index = value;
            }
        }

        /// <summary>
        /// This is the text the state scans. A text rebuilt by CompleteMacroState shows up only in
        /// the state that its Next returns.
        /// </summary>
        public virtual string Text
        {
            get { return _text; }
        }
    }
}

namespace WelteNo.Common.Email.MacroFinderStateMachine
{
    /// <summary>
    /// A step of the walk through a text that finds its macros.
    /// </summary>
    internal interface IMacroFinderState
    {
        /// <summary>
        /// Whether the step has just read a whole macro.
        /// </summary>
        bool HasMacro { get; }

        /// <summary>
        /// The name of the macro read (without its prefix and suffix).
        /// </summary>
        string GetMacro();

        /// <summary>
        /// Puts the value in place of the macro read.
        /// </summary>
        void ReplaceMacro(string newValue);

        bool IsFinished { get; }

        /// <summary>
        /// The next step.
        /// </summary>
        IMacroFinderState Next();

        /// <summary>
        /// The text with the replacements made so far.
        /// </summary>
        string Text { get; }
    }
}

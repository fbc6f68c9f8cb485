/*
 * Input model with the replacement string, the source text and the regex pattern.
 */
using FenmeBex.Activities.Common;

namespace WelteNo
{
    public class ReplaceTextInput : WFActionInput
    {
        public string ReplacementText { get; set; }
        public string InputText { get; set; }
        public string Pattern { get; set; }

    }
}

/*
 * Input model carrying a text and a pattern string for an action.
 */
using FenmeBex.Activities.Common;

namespace WelteNo
{
    public class CaptureAllTextInput : WFActionInput
    {
        public string InputText { get; set; }
        public string Pattern { get; set; }

    }
}

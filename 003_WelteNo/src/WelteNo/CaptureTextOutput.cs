/*
 * Output model returning the matched text, null when nothing matched.
 */
using FenmeBex.Activities.Common;

namespace WelteNo
{
    public class CaptureTextOutput : WFActionOutput
    {
        public string OutputText { get; set; }

    }
}

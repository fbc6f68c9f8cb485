/*
 * Output model holding the text after replacement.
 */
using FenmeBex.Activities.Common;

namespace WelteNo
{
    public class ReplaceTextOutput : WFActionOutput
    {
        public string OutputText { get; set; }
    }
}

/*
 * Output model holding the decoded text.
 */
using FenmeBex.Activities.Common;

namespace WelteNo
{
    public class DecodeWebTextOutput : WFActionOutput
    {
        public string OutputText { get; set; }

    }
}

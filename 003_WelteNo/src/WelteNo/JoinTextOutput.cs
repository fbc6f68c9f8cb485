/*
 * Output model holding the joined text.
 */
using FenmeBex.Activities.Common;

namespace WelteNo
{
    public class JoinTextOutput : WFActionOutput
    {
        public string OutputText { get; set; }

    }
}

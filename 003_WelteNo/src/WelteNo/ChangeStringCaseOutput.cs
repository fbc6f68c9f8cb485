/*
 * Output model holding the case-converted text.
 */
using FenmeBex.Activities.Common;

namespace WelteNo
{
    public class ChangeStringCaseOutput : WFActionOutput
    {
        public string OutputText { get; set; }
    }
}

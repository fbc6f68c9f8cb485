/*
 * Output model holding the decoded text.
 */
using FenmeBex.Activities.Common;

namespace WelteNo
{
    public class ConvertFromBase64Output : WFActionOutput
    {
        public string OutputText { get; set; }

    }
}

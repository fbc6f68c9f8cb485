/*
 * Result carrying the selected part as text, which is empty when the part is absent.
 */
using FenmeBex.Activities.Common;

namespace WelteNo
{
    public class GetEmailPropertyOutput : WFActionOutput
    {
        public string OutputVariable { get; set; }
    }
}

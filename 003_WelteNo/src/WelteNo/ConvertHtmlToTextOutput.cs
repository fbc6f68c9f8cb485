/*
 * Output model holding the plain text produced from the HTML.
 */
using FenmeBex.Activities.Common;

namespace WelteNo
{
    public class ConvertHtmlToTextOutput : WFActionOutput
    {
        public string OutputText { get; set; }
    }
}

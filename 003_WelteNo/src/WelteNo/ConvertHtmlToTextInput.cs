/*
 * Input model carrying the HTML fragment to convert.
 */
using FenmeBex.Activities.Common;

namespace WelteNo
{
    public class ConvertHtmlToTextInput : WFActionInput
    {
        public string InputHtml { get; set; }

    }
}

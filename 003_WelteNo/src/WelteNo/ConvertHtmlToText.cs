/*
 * Workflow action that turns an HTML fragment into plain text by handing it to an HtmlToText
 * converter and returning the converter's result unchanged. Null or empty HTML is rejected with a
 * parameter exception before a converter is created.
 */
using FenmeBex.Activities.Common;
using WelteNo.Common.Strings;
using System.Threading.Tasks;

namespace WelteNo
{
    [WFAction(ID = "{62BA9E44-ACFD-4515-BE4A-AB5AC339E05E}")]
    public class ConvertHtmlToText : DirectActionWF<ConvertHtmlToTextInput, ConvertHtmlToTextOutput>
    {
        public string InputHtml { get; protected set; }

        #region Inputs
        public ConvertHtmlToText(ConvertHtmlToTextInput input)
            : base(input)
        {
            InputHtml = input.InputHtml;
        }
        #endregion

        protected void ValidateArguments()
        {
            if (string.IsNullOrEmpty(InputHtml))
                throw new ParameterEmptyException("InputHtml");
        }
        protected override async Task<ConvertHtmlToTextOutput> ActionBody()
        {
            ValidateArguments();
            // A fresh converter is built for every run, so no converter instance is shared between
            // calls.
            HtmlToText converter = new HtmlToText();
            string result = converter.ConvertHtml(InputHtml);
            WriteToLog("The HTML fragment has been converted to plain text.");

            return new ConvertHtmlToTextOutput() { Succeded = true, OutputText = result };
        }
    }
}

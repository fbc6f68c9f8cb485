/*
 * Workflow action that escapes InputText for URLs or HTML using HttpUtility, choosing one of four
 * encoders by an integer cast to EncoderType. Empty input is rejected before encoding. A value
 * outside 0 to 3 returns an empty result while still reporting success.
 */
using FenmeBex.Activities.Common;
using System.Web;
using System.Threading.Tasks;

namespace WelteNo
{
    [WFAction(ID = "{06017764-6FA2-4852-802B-F1A35DEFCEE8}")]
    public class EncodeWebText : DirectActionWF<EncodeWebTextInput, EncodeWebTextOutput>
    {
        public string InputText { get; protected set; }
        public EncoderType SelectedEncoderType { get; protected set; }

        #region Inputs
        public EncodeWebText(EncodeWebTextInput input)
            : base(input)
        {
            InputText = input.InputText;
            SelectedEncoderType = (EncoderType)input.SelectedEncoderType;
        }
        #endregion

        protected void ValidateArguments()
        {
            if (string.IsNullOrEmpty(InputText))
                throw new ParameterEmptyException("InputText");
        }
        protected override async Task<EncodeWebTextOutput> ActionBody()
        {
            ValidateArguments();
            string result = string.Empty;
            // The two URL encoders differ: Url turns "a b" into "a+b" and also escapes "/", while
            // UrlPath gives "a%20b" and keeps path separators. Html turns "<" into "&lt;".
            switch (SelectedEncoderType)
            {
                case EncoderType.Url:
                    result = HttpUtility.UrlEncode(InputText);
                    break;
                case EncoderType.UrlPath:
                    result = HttpUtility.UrlPathEncode(InputText);
                    break;
                case EncoderType.Html:
                    result = HttpUtility.HtmlEncode(InputText);
                    break;
                case EncoderType.HtmlAttribute:
                    result = HttpUtility.HtmlAttributeEncode(InputText);
                    break;
            }
            WriteToLog("The text has been encoded using {0} encoder.", SelectedEncoderType);

            return new EncodeWebTextOutput()
            {
                Succeded = true,
                OutputText = result
            };
        }

        /// <summary>
        /// The declaration order fixes the integer mapping: 0 Url, 1 UrlPath, 2 Html, 3
        /// HtmlAttribute.
        /// </summary>
        public enum EncoderType
        {
            Url,
            UrlPath,
            Html,
            HtmlAttribute

        }
    }
}

/*
 * Workflow action that reverses URL or HTML encoding on InputText using HttpUtility, with the
 * decoder chosen by an integer cast to DecoderType. Empty input is rejected first. A value other
 * than 0 or 1 leaves the result empty, and the log message then shows the raw number instead of a
 * decoder name.
 */
using FenmeBex.Activities.Common;
using System.Web;
using System.Threading.Tasks;

namespace WelteNo
{
    [WFAction(ID = "{69B7FC28-67BB-405E-9B3B-60D1E1264A7F}")]
    public class DecodeWebText : DirectActionWF<DecodeWebTextInput, DecodeWebTextOutput>
    {
        public string InputText { get; protected set; }
        public DecoderType SelectedDecoderType { get; protected set; }

        #region Inputs
        public DecodeWebText(DecodeWebTextInput input)
            : base(input)
        {
            InputText = input.InputText;
            SelectedDecoderType = (DecoderType)input.SelectedDecoderType;
        }
        #endregion

        protected void ValidateArguments()
        {
            if (string.IsNullOrEmpty(InputText))
                throw new ParameterEmptyException("InputText");
        }

        protected override async Task<DecodeWebTextOutput> ActionBody()
        {
            ValidateArguments();
            string result = string.Empty;
            // Url turns "+" into a space and %XX escapes into characters, so "a+b%21" becomes "a
            // b!". Html turns entities such as "&lt;" into "<".
            switch (SelectedDecoderType)
            {
                case DecoderType.Url:
                    result = HttpUtility.UrlDecode(InputText);
                    break;
                case DecoderType.Html:
                    result = HttpUtility.HtmlDecode(InputText);
                    break;
            }
            WriteToLog("The text has been decoded using {0} decoder.", SelectedDecoderType);

            return new DecodeWebTextOutput()
            {
                Succeded = true,
                OutputText = result
            };
        }

        public enum DecoderType
        {

            Url,
            Html

        }
    }
}

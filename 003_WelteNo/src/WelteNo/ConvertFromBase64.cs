/*
 * Workflow action that decodes a Base64 string into bytes and turns them into text with a
 * character encoding chosen by an integer. Empty input is rejected before decoding. Input that is
 * not valid Base64 makes Convert.FromBase64String throw a FormatException, which fails the action.
 */
using System;
using System.Linq;
using System.Text;
using FenmeBex.Activities.Common;
using System.Threading.Tasks;

namespace WelteNo
{
    [WFAction(ID = "{604A27D3-A7C6-4D1F-A2AC-2E2CCD26FE52}")]
    public class ConvertFromBase64 : DirectActionWF<ConvertFromBase64Input, ConvertFromBase64Output>
    {
        public string InputText { get; protected set; }
        public int SelectedEncodingType { get; protected set; }

        #region Inputs
        public ConvertFromBase64(ConvertFromBase64Input input)
            : base(input)
        {
            InputText = input.InputText;
            SelectedEncodingType = input.SelectedEncodingType;
        }
        #endregion

        protected void ValidateArguments()
        {
            if (string.IsNullOrEmpty(InputText))
                throw new ParameterEmptyException("InputText");
        }

        protected override async Task<ConvertFromBase64Output> ActionBody()
        {
            ValidateArguments();
            string result = string.Empty;
            // 0 uses Encoding.Default, 1 ASCII, 2 UTF-16 little-endian, 3 UTF-8 and 4 UTF-32. Any
            // other value leaves result empty while the log still reports a conversion. For
            // example, "aGk=" decodes to bytes 0x68 0x69, which case 3 reads as "hi".
            switch (SelectedEncodingType)
            {
                case 0:
                    result = Encoding.Default.GetString(Convert.FromBase64String(InputText));
                    break;
                case 1:
                    result = Encoding.ASCII.GetString(Convert.FromBase64String(InputText));
                    break;
                case 2:
                    result = Encoding.Unicode.GetString(Convert.FromBase64String(InputText));
                    break;
                case 3:
                    result = Encoding.UTF8.GetString(Convert.FromBase64String(InputText));
                    break;
                case 4:
                    result = Encoding.UTF32.GetString(Convert.FromBase64String(InputText));
                    break;
            }
            WriteToLog("The text has been converted from BASE64 string.");

            return new ConvertFromBase64Output()
            {
                Succeded = true,
                OutputText = result
            };
        }
    }
}

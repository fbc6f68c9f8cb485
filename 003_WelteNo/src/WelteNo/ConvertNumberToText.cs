/*
 * Workflow action that spells out an integer in words, picking a converter for the language given
 * as an integer cast to TextLanguage. The number reaches the converter as its decimal string, and
 * an unsupported language value throws before any conversion. There is no ValidateArguments step,
 * so any int value is accepted.
 */
using System;
using FenmeBex.Activities.Common;
using WelteNo.Common.Strings.NumberToWords;
using System.Threading.Tasks;

namespace WelteNo
{
    [WFAction(ID = "{096CA076-C0C6-433D-A46A-19097DE05B15}")]
    public class ConvertNumberToText : DirectActionWF<ConvertNumberToTextInput, ConvertNumberToTextOutput>
    {
        public int InputNumber { get; protected set; }

        public TextLanguage textLanguage { get; protected set; }

        #region Inputs
        public ConvertNumberToText(ConvertNumberToTextInput input)
            : base(input)
        {
            InputNumber = input.InputNumber;
            // The integer maps by enum order: 0 English, 1 French, 2 German, 3 Russian. This
            // differs from the order of the switch cases below.
            textLanguage = (TextLanguage)input.Language;
        }
        #endregion

        protected override async Task<ConvertNumberToTextOutput> ActionBody()
        {
            INumberToWords numberCoverter = null;
            switch (textLanguage)
            {
                case TextLanguage.English:
                    numberCoverter = new English();                   
                    break;
                case TextLanguage.Russian:
                    numberCoverter = new Russian();
                    break;
                case TextLanguage.German:
                    numberCoverter = new German();
                    break;
                case TextLanguage.French:
                    numberCoverter = new French();
                    break;
                default:
                    // Values outside 0 to 3 land here and fail the action with a generic
                    // exception.
                    throw new Exception("The specified language is not supported.");
            }

            var result = numberCoverter.ToWords(InputNumber.ToString());
            WriteToLog("The number has been converted to text in {0}.", textLanguage);

            return new ConvertNumberToTextOutput() {
                Succeded = true,
                OutputText = result
            };
        }

        public enum TextLanguage
        {
            English,
            French,
            German,
            Russian
        }
    }

    

}

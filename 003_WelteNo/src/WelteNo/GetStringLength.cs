/*
 * Workflow action that reports the character count of Input. It treats null as length 0 and skips
 * validation, so empty input succeeds.
 */
using FenmeBex.Activities.Common;
using System.Threading.Tasks;

namespace WelteNo
{
    [WFAction(ID = "{D4997D76-55AC-4110-B973-07E83D1A890F}")]
    public class GetStringLength : DirectActionWF<GetStringLengthInput, GetStringLengthOutput>
    {
        public string Input { get; protected set; }

        #region Inputs
        public GetStringLength(GetStringLengthInput input)
            : base(input)
        {
            Input = input.Input;
        }
        #endregion

        protected override async Task<GetStringLengthOutput> ActionBody()
        {
            int len = Input != null ? Input.Length : 0;
            // The unit word is singular only for a length of 1, so 0 and 2 both read "characters".
            WriteToLog("The length of the input string is {0} {1}.", len, len == 1 ? "character" : "characters");

            return new GetStringLengthOutput()
            {
                Succeded = true,
                Output = len
            };
        }
    }
}

/*
 * Workflow action that cuts a substring from InputText, clamping StartIndex and Length so
 * out-of-range values shrink the result instead of throwing. A start at or past the end returns a
 * null OutputText while still reporting success. A negative Length takes everything from the start
 * onward.
 */
using FenmeBex.Activities.Common;
using System.Threading.Tasks;

namespace WelteNo
{
    [WFAction(ID = "{C6A6C875-3DB8-41B8-8E70-4C5E559111EB}")]
    public class ExtractSubstring : DirectActionWF<ExtractSubstringInput, ExtractSubstringOutput>
    {
        public string InputText { get; protected set; }
        public int Length { get; protected set; }
        public int StartIndex { get; protected set; }

        #region Inputs
        public ExtractSubstring(ExtractSubstringInput input)
            : base(input)
        {
            InputText = input.InputText;
            Length = input.Length;
            StartIndex = input.StartIndex;
        }
        #endregion

        protected void ValidateArguments()
        {
            if (string.IsNullOrEmpty(InputText))
                throw new ParameterEmptyException("InputText");
        }
        protected override async Task<ExtractSubstringOutput> ActionBody()
        {
            ValidateArguments();
            string result = null;
            int len = InputText.Length;
            // Negative start indexes are treated as 0, so StartIndex -3 with Length 2 on "abcdef"
            // gives "ab".
            int ind = 
                StartIndex >= 0 ? StartIndex : 0;
                              
            if (len <= ind)
            {
                WriteToLog("Start index exceeds the input string length.");
                return new ExtractSubstringOutput()
                {
                    Succeded = true,
                    OutputText = result
                };
            }

            int remain = len - ind;
            // Length is capped at the characters remaining. For "abcdef" with StartIndex 2 and
            // Length 10, 4 characters remain, giving "cdef". Length 0 gives an empty string.
            int substrLen =
                remain < Length ? remain : Length;

            if (Length < 0)
                result = InputText.Substring(ind);
            else
                result = InputText.Substring(ind, substrLen);
            WriteToLog("The substring has been extracted.");

            return new ExtractSubstringOutput()
            {
                Succeded = true,
                OutputText = result
            };
        }
    }
}

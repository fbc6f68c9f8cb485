/*
 * Workflow action that runs a regular-expression replace over InputText and returns the rewritten
 * text. Validation rejects blank or whitespace-only text and pattern. When the stored REOptions
 * property is null, it falls back to default regex options and logs the defaults it uses.
 */
using System;
using FenmeBex.Activities.Common;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace WelteNo
{
    [WFAction(ID = "{41677F9A-2A08-4545-A95D-91F95F5C670D}")]
    public class ReplaceText : DirectActionWF<ReplaceTextInput, ReplaceTextOutput>
    {
        public string InputText { get; protected set; }
        public string Pattern { get; protected set; }
        public string ReplacementText { get; protected set; }

        [WFStoreProperty]
        public HWERegexOptions REOptions { get; protected set; }
        #region Inputs
        public ReplaceText(ReplaceTextInput input)
            : base(input)
        {
            InputText = input.InputText;
            Pattern = input.Pattern;
            ReplacementText = input.ReplacementText;
        }
        #endregion

        protected void ValidateArguments()
        {
            // Whitespace-only text counts as missing, so "   " fails validation instead of passing
            // through unchanged.
            if (string.IsNullOrWhiteSpace(InputText))
                throw new ParameterEmptyException("InputText");
            if (string.IsNullOrWhiteSpace(Pattern))
                throw new ParameterEmptyException("Pattern");

            if (REOptions == null)
            {
                REOptions = new HWERegexOptions();
                WriteToLog(string.Format("Cannot find regular expression options. Using default options: {0}", REOptions));
            }
        }

        protected override async Task<ReplaceTextOutput> ActionBody()
        {
            ValidateArguments();
            // Every match is replaced, and ReplacementText follows .NET substitution syntax, so
            // pattern "(\w+)@" with replacement "$1 at " turns "me@" into "me at ".
            string plainTextContent = Regex.Replace(InputText, Pattern, ReplacementText, REOptions.ToRegexOptions());
            WriteToLog("Replacement has been completed.");
               
            return new ReplaceTextOutput()
            {
                Succeded = true,
                OutputText = plainTextContent
            };
            
        }
    }


}

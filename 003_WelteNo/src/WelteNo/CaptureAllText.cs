/*
 * Finds every match of a regular expression in the input text and returns the matches as a
 * dictionary keyed by match position. The constructor copies the text and the pattern from the
 * input. The regex options are a stored property that the constructor never sets. ActionBody calls
 * RestoreStoreProperties, then ValidateArguments, then runs the match, and this order must hold
 * for the default-options step to see the restored value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FenmeBex.Activities.Common;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace WelteNo
{
    [WFAction(ID = "{444D509D-91AC-4684-BCEF-7429682F1E2E}")]
    public class CaptureAllText : DirectActionWF<CaptureAllTextInput, CaptureAllTextOutput>
    {
        public string InputText { get; protected set; }
        public string Pattern { get; protected set; }

        [WFStoreProperty]
        public HWERegexOptions REOptions { get; protected set; }

        public CaptureAllText(CaptureAllTextInput input)
            : base(input)
        {
            InputText = input.InputText;
            Pattern = input.Pattern;
        }
        protected void ValidateArguments()
        {
            // Only null or empty text is rejected, so whitespace-only text is accepted, unlike the
            // pattern below.
            if (string.IsNullOrEmpty(InputText))
            {
                throw new ParameterEmptyException("InputText");
            }

            if (string.IsNullOrWhiteSpace(Pattern))
            {
                throw new ParameterEmptyException("Pattern");
            }

            if (REOptions == null)
            {
                REOptions = new HWERegexOptions();
                WriteToLog(string.Format("Cannot find regular expression options. Using default options: {0}", REOptions));
            }
            
        }
        protected override async Task<CaptureAllTextOutput> ActionBody()
        {
            RestoreStoreProperties();
            ValidateArguments();
            // An invalid pattern makes Regex.Matches throw ArgumentException, which leaves the
            // action without a result.
            MatchCollection mc = Regex.Matches(InputText, Pattern, REOptions.ToRegexOptions());
            Dictionary<string, string> output = new Dictionary<string, string>();
            if (mc.Count > 0)
            {
                int i = 0;
                foreach (Match m in mc)
                {
                    // Keys are the zero-based match order and values are the whole-match text, not
                    // groups: input "a1b22" with pattern \d+ gives {"0":"1","1":"22"}. No match
                    // leaves the dictionary empty, and success is still true.
                    output.Add(i.ToString(), m.Value);
                    i++;
                }
            }
            WriteToLog("{0} matches found.", output.Count);

            return new CaptureAllTextOutput() { Succeded = true, Output = output };
        }
    }

}

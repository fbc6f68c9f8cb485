/*
 * Workflow action that finds the first regular-expression match of Pattern in InputText and
 * returns the matched text. The constructor copies the text and pattern from the input object. The
 * regex options come from a stored property restored at the start of ActionBody. Validation then
 * rejects empty text or a blank pattern and falls back to default options when none are set. A
 * failed match still reports success, with OutputText left null.
 */
using FenmeBex.Activities.Common;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace WelteNo
{
    [WFAction(ID = "{89C52E99-C3FE-4FD2-8234-50F2E386FDF0}")]
    public class CaptureText : DirectActionWF<CaptureTextInput, CaptureTextOutput>
    {
        public string InputText { get; protected set; }
        public string Pattern { get; protected set; }

        [WFStoreProperty]
        public HWERegexOptions REOptions { get; protected set; }
        public CaptureText(CaptureTextInput input)
            : base(input)
        {
            InputText = input.InputText;
            Pattern = input.Pattern;

            
        }
        protected void ValidateArguments()
        {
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
        
        protected override async Task<CaptureTextOutput> ActionBody()
        {
            // Restoring runs before validation so the REOptions null check sees whatever the
            // restore step set, instead of replacing it with defaults first.
            RestoreStoreProperties();
            ValidateArguments();
            Match match = Regex.Match(InputText, Pattern, REOptions.ToRegexOptions());
            if (!match.Success)
            {
                WriteToLog("The regular expression does not match the specified string.");
                return new CaptureTextOutput() { Succeded = true };
            }

            WriteToLog("");
            return new CaptureTextOutput() { Succeded = true, OutputText = match.Value };
        }
    }

}

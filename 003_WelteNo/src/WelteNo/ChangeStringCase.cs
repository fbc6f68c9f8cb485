/*
 * Workflow action that converts InputText to upper, lower, title or sentence case, chosen by an
 * integer cast to StringCase. All four conversions use the current thread culture. Title and
 * sentence case then pass their result through FixRomanNumbers and FixIrelandNames, in that order,
 * to restore capitals on Roman-numeral words and on names after "Mc" or "O'". Null or empty input
 * is rejected before any conversion.
 */
using System;
using System.Linq;
using System.Text;
using FenmeBex.Activities.Common;
using System.Web;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace WelteNo
{
    [WFAction(ID = "{11D9CCF3-60C1-4972-A457-679F5E79872A}")]
    public class ChangeStringCase : DirectActionWF<ChangeStringCaseInput, ChangeStringCaseOutput>
    {
        public string InputText { get; protected set; }
        public StringCase Case { get; protected set; }

        #region Inputs
        public ChangeStringCase(ChangeStringCaseInput input)
            : base(input)
        {
            InputText = input.InputText;
            // A value outside 0 to 3 casts without error but matches no case, leaving the output
            // an empty string.
            Case = (StringCase)input.CaseType;
        }
        #endregion

        protected void ValidateArguments()
        {
            if (string.IsNullOrEmpty(InputText))
            {
                throw new ParameterEmptyException("InputText");
            }
        }

        protected override async Task<ChangeStringCaseOutput> ActionBody()
        {
            ValidateArguments();
            string r = string.Empty;
            switch (Case)
            {
                case StringCase.UpperCase:
                    r = InputText.ToUpper();
                    WriteToLog("The input string has been converted to upper case.");
                    break;
                case StringCase.LowerCase:
                    r = InputText.ToLower();
                    WriteToLog("The input string has been converted to lower case.");
                    break;
                case StringCase.TitleCase:
                    var ci = System.Threading.Thread.CurrentThread.CurrentCulture;
                    var ti = ci.TextInfo;

                    // ToTitleCase leaves all-uppercase words untouched, so fully uppercase input
                    // is lowercased first: "HENRY VIII" becomes "henry viii", then "Henry Viii",
                    // and FixRomanNumbers restores "VIII".
                    r = ti.ToTitleCase(InputText == ti.ToUpper(InputText) ? ti.ToLower(InputText) : InputText);
                    r = FixRomanNumbers(r);
                    r = FixIrelandNames(r);
                    WriteToLog("The input string has been converted to title case.");
                    break;
                case StringCase.SentenceCase:

                    string res = string.Empty;

                    res = ToSentenceCase(InputText, System.Threading.Thread.CurrentThread.CurrentCulture);

                    r = FixRomanNumbers(res);
                    r = FixIrelandNames(r);
                    WriteToLog("The input string has been converted to sentence case.");
                    break;
            }
            return new ChangeStringCaseOutput() { Succeded = true, OutputText = r };
        }

        #region String Case Corrections
        public string FixIrelandNames(string input)
        {
            StringBuilder ss = new StringBuilder();
            char c = '\0';
            char d = '\0';
            char i = '\0';

            // A sliding window tracks the last three characters: after the shifts, c is two
            // characters back, d one back and i the current one. The current character is
            // uppercased when c and d are exactly "O'" or "Mc", so "Mcdonald" becomes "McDonald";
            // lowercase "mc" does not trigger it.
            for (int j = 0; j < input.Length; j++)
            {
                char c1 = input[j];
                c = d;
                d = i;
                i = c1;

                if (c == 'O' && d == '\'')
                    i = c1.ToString().ToUpper().ToCharArray()[0];
                else
                    if (c == 'M' && d == 'c')
                    i = c1.ToString().ToUpper().ToCharArray()[0];

                ss.Append(i);
            }
            return ss.ToString();
        }
        public string FixRomanNumbers(string input)
        {
            if (string.IsNullOrEmpty(input))
                return input;

            // The padding spaces let a numeral at the very start or end meet the regex's
            // surrounding \s+, and Substring strips them again afterwards. Each whole word shaped
            // like a Roman numeral is uppercased, matched case-insensitively, so "chapter iv"
            // becomes "chapter IV".
            string ss = string.Format(" {0} ", input);
            Regex r1 = new Regex(@"\s+(M{0,4}(CM|CD|D?C{0,3})(XC|XL|L?X{0,3})(IX|IV|V?I{0,3}))\s+", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            ss = r1.Replace(ss, delegate (Match m)
            {
                return m.Value.ToUpper();
            });
            ss = ss.Substring(1, ss.Length - 2);
            return ss;
        }
        public string ToSentenceCase(string input, System.Globalization.CultureInfo ci)
        {
            // Finds the first word at the start of each line, or after one of the class's
            // characters plus whitespace, in the already lowercased text: "HELLO. how ARE you"
            // becomes "Hello. How are you".
            Regex r1 = new Regex(@"(^|[.!?\u0010\u0013]\s+)(\w+)", RegexOptions.Multiline | RegexOptions.Compiled);
            return r1.Replace(input.ToLower(ci), delegate (Match m)
            {
                return m.Groups[1].Value + m.Groups[2].Value.Substring(0, 1).ToUpper() + m.Groups[2].Value.Substring(1);
            });
        }

        #endregion

        public enum StringCase { UpperCase, LowerCase, TitleCase, SentenceCase }

    }
}

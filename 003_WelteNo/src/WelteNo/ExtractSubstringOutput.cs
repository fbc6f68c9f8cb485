/*
 * Output model holding the extracted substring, null when the start is past the end.
 */
using FenmeBex.Activities.Common;

namespace WelteNo
{
    public class ExtractSubstringOutput : WFActionOutput
    {
        public string OutputText { get; set; }

    }
}

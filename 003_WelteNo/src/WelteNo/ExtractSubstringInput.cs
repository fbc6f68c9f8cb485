/*
 * Input model with the source text, the start index and the substring length.
 */
using FenmeBex.Activities.Common;

namespace WelteNo
{
    public class ExtractSubstringInput : WFActionInput
    {
        public string InputText { get; set; }
        public int Length { get; set; }
        public int StartIndex { get; set; }

    }
}

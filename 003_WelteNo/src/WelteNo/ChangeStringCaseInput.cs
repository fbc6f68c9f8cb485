/*
 * Input model with the text and an integer selecting the target case.
 */
using FenmeBex.Activities.Common;

namespace WelteNo
{
    public class ChangeStringCaseInput : WFActionInput
    {
        public string InputText { get; set; }
        public int CaseType { get; set; }

    }
}

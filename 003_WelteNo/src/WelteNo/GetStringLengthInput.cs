/*
 * Input model carrying the string whose length is measured.
 */
using FenmeBex.Activities.Common;

namespace WelteNo
{
    public class GetStringLengthInput : WFActionInput
    {
        public string Input { get; set; }

    }
}

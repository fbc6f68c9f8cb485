/*
 * Adds one int, Result, to the base action output.
 */
using FenmeBex.Activities.Common;

namespace WelteNo
{
    public class WordFindTextOutput : WFActionOutput
    {
        public int Result { get; set; }
    }
}

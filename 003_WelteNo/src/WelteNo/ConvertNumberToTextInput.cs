/*
 * Input model with the number to spell out and an integer language code.
 */
using FenmeBex.Activities.Common;

namespace WelteNo
{
    public class ConvertNumberToTextInput : WFActionInput
    {
        public int InputNumber { get; set; }
        public int Language { get; set; }

    }
}

/*
 * Input model with the text to encode and an integer selecting the encoder.
 */
using FenmeBex.Activities.Common;

namespace WelteNo
{
    public class EncodeWebTextInput : WFActionInput
    {
        public string InputText { get; set; }
        public int SelectedEncoderType { get; set; }

    }
}

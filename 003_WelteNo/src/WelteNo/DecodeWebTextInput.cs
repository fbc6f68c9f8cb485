/*
 * Input model with the encoded text and an integer selecting the decoder.
 */
using FenmeBex.Activities.Common;

namespace WelteNo
{
    public class DecodeWebTextInput : WFActionInput
    {
        public string InputText { get; set; }
        public int SelectedDecoderType { get; set; }

    }
}

/*
 * Input model with the Base64 text and an integer selecting the encoding.
 */
using FenmeBex.Activities.Common;

namespace WelteNo
{
    public class ConvertFromBase64Input : WFActionInput
    {
        public string InputText { get; set; }
        public int SelectedEncodingType { get; set; }

    }
}

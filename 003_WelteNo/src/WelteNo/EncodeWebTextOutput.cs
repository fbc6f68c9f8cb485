/*
 * Output model holding the encoded text.
 */
using FenmeBex.Activities.Common;

namespace WelteNo
{
    public class EncodeWebTextOutput : WFActionOutput
    {
        public string OutputText { get; set; }

    }
}

/*
 * Output model holding the number written out in words.
 */
using FenmeBex.Activities.Common;

namespace WelteNo
{
    public class ConvertNumberToTextOutput : WFActionOutput
    {
        public string OutputText { get; set; }
    }
}

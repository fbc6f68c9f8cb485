/*
 * Output model holding the measured string length.
 */
using FenmeBex.Activities.Common;

namespace WelteNo
{
    public class GetStringLengthOutput : WFActionOutput
    {
        public int Output { get; set; }

    }
}

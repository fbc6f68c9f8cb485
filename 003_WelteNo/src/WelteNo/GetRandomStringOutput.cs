/*
 * Output model holding the generated random string.
 */
using FenmeBex.Activities.Common;

namespace WelteNo
{
    public class GetRandomStringOutput : WFActionOutput
    {
        public string OutputVariable { get; set; }

    }
}

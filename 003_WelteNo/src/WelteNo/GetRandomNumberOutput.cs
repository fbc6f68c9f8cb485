/*
 * Output model holding the generated random integer.
 */
using FenmeBex.Activities.Common;

namespace WelteNo
{
    public class GetRandomNumberOutput : WFActionOutput
    {
        public int OutputVariable { get; set; }

    }
}

/*
 * Input model with the inclusive lower and upper bounds of the range.
 */
using FenmeBex.Activities.Common;

namespace WelteNo
{
    public class GetRandomNumberInput : WFActionInput
    {
        public int RangeMin { get; set; }
        public int RangeMax { get; set; }

    }
}

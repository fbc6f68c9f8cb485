/*
 * Output model holding the expression's result as a string.
 */
using FenmeBex.Activities.Common;

namespace WelteNo
{
    public class EvaluateMathExpressionOutput : WFActionOutput
    {
        public string Variable { get; set; }

    }
}

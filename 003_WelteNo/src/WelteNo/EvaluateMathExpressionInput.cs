/*
 * Input model carrying the math expression text to evaluate.
 */
using FenmeBex.Activities.Common;

namespace WelteNo
{
    public class EvaluateMathExpressionInput : WFActionInput
    {
        public string MathExpression { get; set; }

    }
}

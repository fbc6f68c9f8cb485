/*
 * Workflow action that evaluates a text expression with NCalc and returns the result as a string.
 * Blank or whitespace-only expressions are rejected. Parse or evaluation errors from NCalc are not
 * caught here and fail the action.
 */
using System;
using FenmeBex.Activities.Common;
using NCalc;
using System.Threading.Tasks;

namespace WelteNo
{
    [WFAction(ID = "{7BE66A45-6595-4088-A5A6-5FA1EF16DC3F}")]
    public class EvaluateMathExpression : DirectActionWF<EvaluateMathExpressionInput, EvaluateMathExpressionOutput>
    {
        public string MathExpression { get; protected set; }

        #region Inputs
        public EvaluateMathExpression(EvaluateMathExpressionInput input)
            : base(input)
        {

            MathExpression = input.MathExpression;

        }
        #endregion

        protected void ValidateArguments()
        {
            if (String.IsNullOrWhiteSpace(MathExpression))
                throw new ParameterEmptyException("MathExpression");
        }

        protected override async Task<EvaluateMathExpressionOutput> ActionBody()
        {
            ValidateArguments();
            Expression exp = new Expression(MathExpression);
            // Evaluate returns an object whose ToString is both logged and returned, so "2 + 3 *
            // 4" yields the text "14".
            var res = exp.Evaluate();
            WriteToLog("Expression was evaluated, result: " + res.ToString());
            return new EvaluateMathExpressionOutput() { Succeded = true, Variable = res.ToString() };
        }
    }
}

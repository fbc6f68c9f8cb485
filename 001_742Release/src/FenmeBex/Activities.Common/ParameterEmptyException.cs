/*
 * Error for an input parameter with no value, named in its message.
 */
namespace FenmeBex.Activities.Common
{
    public class ParameterEmptyException : ParameterException
    {
        public ParameterEmptyException(string parameterName)
            : base(string.Format("Parameter '{0}' is empty.", parameterName))
        {
        }

    }
}

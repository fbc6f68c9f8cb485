/*
 * Error about an action's input parameter, alone or wrapping the exception that caused it.
 */
using System;

namespace FenmeBex.Activities.Common
{
    public class ParameterException : HweException
    {
        public ParameterException(string message) : base(message)
        {
        }

        public ParameterException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}

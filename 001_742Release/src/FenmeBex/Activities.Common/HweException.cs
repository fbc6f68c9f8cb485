/*
 * Error the actions raise; Run turns it into a failed output with its message.
 */
using System;

namespace FenmeBex.Activities.Common
{
    public class HweException : Exception
    {
        public HweException(string message) : base(message)
        {
        }

        public HweException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}

/*
 * Event contract and payload for log messages. RetryableQuery raises these events, and
 * CommonActionWF has handler methods with the matching signature.
 */
using System;

namespace FenmeBex.Activities.Common
{
    public interface ICanWriteToLog
    {
        event EventHandler<WriteToLogEventArgs> WriteToLog;
    }

    /// <summary>
    /// Аргументы для события логирования
    /// </summary>
    public class WriteToLogEventArgs : EventArgs
    {
        /// <summary>
        /// Set once in the constructor and read by the handlers.
        /// </summary>
        public string Message { get; private set; }

        public WriteToLogEventArgs(string message)
        {
            this.Message = message;
        }
    }
}

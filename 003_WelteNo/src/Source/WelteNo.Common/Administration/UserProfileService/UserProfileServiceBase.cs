/*
 * Abstract base that leaves property reads and writes to subclasses. It gives them two separate
 * log events, raised through protected helpers.
 */
using FenmeBex.Activities.Common;
using System;

namespace WelteNo.Common.Administration
{
    /// <summary>
    /// Базовый класс для общих концепций реализации IUserProfileService.
    /// </summary>
    public abstract class UserProfileServiceBase : IUserProfileService, ICanWriteToLog
    {
        public abstract string GetProperty(string loginName, string propertyName);
        public abstract void SetProperty(string loginName, string propertyName, string value);

        public event EventHandler<WriteToLogEventArgs> WriteToLog;
        /// <summary>
        /// A separate channel from WriteToLog; where a message ends up depends on which helper a
        /// subclass calls and who subscribed.
        /// </summary>
        public event EventHandler<WriteToLogEventArgs> WriteToServerLog;

        protected void OnWriteToLog(string message)
        {
            // With no subscribers the null-conditional call does nothing, so the message is
            // dropped silently.
            WriteToLog?.Invoke(this, new WriteToLogEventArgs(message));
        }
        protected void OnWriteToServerLog(string message)
        {
            WriteToServerLog?.Invoke(this, new WriteToLogEventArgs(message));
        }
    }
}

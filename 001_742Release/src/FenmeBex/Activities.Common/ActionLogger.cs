using System;

namespace FenmeBex.Activities.Common
{
    /// <summary>
    /// The log of the running action, for helpers that act on its behalf.
    /// </summary>
    public class ActionLogger
    {
        private readonly Action<string> writeToServerLog;

        public ActionLogger(Action<string> writeToServerLog)
        {
            this.writeToServerLog = writeToServerLog;
        }

        public void WriteToServerLog(string message)
        {
            writeToServerLog(message);
        }
    }
}

using System;

namespace FenmeBex.Activities.Common
{
    /// <summary>
    /// The log of the running action, for helpers that act on its behalf; the social actions' console tool also set
    /// whether the workflow history list is there and its console colour.
    /// </summary>
    public class ActionLogger
    {
        private readonly Action<string> writeToServerLog;

        public ActionLogger(Action<string> writeToServerLog)
        {
            this.writeToServerLog = writeToServerLog;
        }

        public bool WorkflowHistoryListAvailable { get; set; }

        public ConsoleColor ConsoleDefaultColor { get; set; }

        public void WriteToServerLog(string message)
        {
            writeToServerLog(message);
        }
    }
}

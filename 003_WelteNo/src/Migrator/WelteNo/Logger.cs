using System;

namespace WelteNo
{
    /// <summary>
    /// Where the social actions' console tool wrote its messages: the workflow history list (when there is one) and
    /// the console, in a colour.
    /// </summary>
    public static class Logger
    {
        public static bool WorkflowHistoryListAvailable { get; set; }

        public static ConsoleColor ConsoleDefaultColor { get; set; }
    }
}

using System;
using FenmeBex.Activities.Common;

namespace WelteNo.Common.Development.PowerShell
{
    /// <summary>
    /// Runs scripts, as the current user or as the one given by SetCredentials.
    /// </summary>
    public interface IPowerShellRuntime : ICanWriteToLog
    {
        event EventHandler<WriteToLogEventArgs> WriteToServerLog;

        ScriptExecutionResult ExecuteScript(string script, IPowerShellContext context);

        void SetCredentials(string loginName, string password);
    }
}

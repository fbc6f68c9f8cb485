using System;
using FenmeBex.Activities.Common;

namespace WelteNo.Common.Development.PowerShell
{
    /// <summary>
    /// A runspace that runs scripts and writes what they write to its log events.
    /// </summary>
    public interface IPowerShellPipeline : ICanWriteToLog, IDisposable
    {
        event EventHandler<WriteToLogEventArgs> WriteToServerLog;

        ScriptExecutionResult ExecuteScript(string script, IPowerShellContext context);
    }
}

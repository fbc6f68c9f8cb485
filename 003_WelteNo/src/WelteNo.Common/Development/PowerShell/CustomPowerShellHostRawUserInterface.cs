using System.Management.Automation.Host;

namespace WelteNo.Common.Development.PowerShell
{
    /// <summary>
    /// The console buffer of the action's host: a workflow has no console, so there is nothing to show.
    /// </summary>
    internal class CustomPowerShellHostRawUserInterface : PSHostRawUserInterface
    {
    }
}

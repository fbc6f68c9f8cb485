using System.Management.Automation.Host;

namespace WelteNo.Common.Development.PowerShell
{
    /// <summary>
    /// The host of the action's runspace: what scripts write goes to the given user interface.
    /// </summary>
    internal class CustomPowerShellHost : PSHost
    {
        private readonly CustomPowerShellHostUserInterface _ui;

        public CustomPowerShellHost(CustomPowerShellHostUserInterface ui)
        {
            _ui = ui;
        }

        public override PSHostUserInterface UI
        {
            get { return _ui; }
        }
    }
}

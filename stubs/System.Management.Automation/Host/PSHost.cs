// Stand-in for System.Management.Automation.Host.PSHost (PowerShell; it does not run on Mono): the program that
// hosts a runspace and gives it a user interface.
namespace System.Management.Automation.Host
{
    public abstract class PSHost
    {
        public abstract PSHostUserInterface UI { get; }
    }
}

// Stand-in for System.Management.Automation.Runspaces.RunspaceFactory (PowerShell; it does not run on Mono).
using System.Management.Automation.Host;

namespace System.Management.Automation.Runspaces
{
    public static class RunspaceFactory
    {
        public static Runspace CreateRunspace(PSHost host)
        {
            return new Runspace();
        }
    }
}

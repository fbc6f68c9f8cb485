// Stand-in for System.Management.Automation.Runspaces.SessionStateProxy (PowerShell; it does not run on Mono): the
// variables a runspace keeps; they stay in this process and do not reach the scripts, which run in `pwsh`.
using System.Collections.Generic;

namespace System.Management.Automation.Runspaces
{
    public class SessionStateProxy
    {
        private readonly Dictionary<string, object> variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public void SetVariable(string name, object value)
        {
            variables[name] = value;
        }
    }
}

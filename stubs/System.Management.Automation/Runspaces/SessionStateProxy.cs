// Stand-in for System.Management.Automation.Runspaces.SessionStateProxy (PowerShell; it does not run on Mono): the
// variables a runspace hands to its scripts.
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

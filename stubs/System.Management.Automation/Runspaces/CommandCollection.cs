// Stand-in for System.Management.Automation.Runspaces.CommandCollection (PowerShell; it does not run on Mono): the
// scripts a pipeline is to run.
using System.Collections.ObjectModel;

namespace System.Management.Automation.Runspaces
{
    /// <summary>
    /// Holds script text as strings, unlike PowerShell's CommandCollection, which holds Command
    /// objects.
    /// </summary>
    public class CommandCollection : Collection<string>
    {
        public void AddScript(string scriptContents)
        {
            Add(scriptContents);
        }
    }
}

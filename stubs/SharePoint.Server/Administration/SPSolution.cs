// Stand-in for Microsoft.SharePoint.Administration (server object model): a deployed farm solution and its servers.
using System.Collections.Generic;

namespace Microsoft.SharePoint.Administration
{
    public class SPSolution
    {
        public SPSolution(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public List<string> DeployedServers { get; } = new List<string>();
    }
}

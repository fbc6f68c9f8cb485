// Stand-in for Microsoft.SharePoint.Administration (server object model): the solutions of the farm.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Administration
{
    public class SPSolutionCollection : List<SPSolution>
    {
        public SPSolution this[string name]
        {
            get { return this.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }
    }
}

// Stand-in for Microsoft.SharePoint.Administration (server object model): a ULS area and its categories.
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Administration
{
    public class SPDiagnosticsArea
    {
        public SPDiagnosticsArea(string name, IEnumerable<SPDiagnosticsCategory> categories)
        {
            Name = name;
            Categories = categories.ToDictionary(c => c.Name);
        }

        public string Name { get; private set; }

        public Dictionary<string, SPDiagnosticsCategory> Categories { get; private set; }
    }
}

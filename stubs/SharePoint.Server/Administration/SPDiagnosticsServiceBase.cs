// Stand-in for Microsoft.SharePoint.Administration (server object model): the ULS logging base; it writes each
// trace to System.Diagnostics.Trace.
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Microsoft.SharePoint.Administration
{
    public abstract class SPDiagnosticsServiceBase
    {
        private readonly string name;

        private Dictionary<string, SPDiagnosticsArea> areas;

        protected SPDiagnosticsServiceBase(string name, SPFarm farm)
        {
            this.name = name;
        }

        public Dictionary<string, SPDiagnosticsArea> Areas
        {
            get { return areas ?? (areas = ProvideAreas().ToDictionary(a => a.Name)); }
        }

        protected abstract IEnumerable<SPDiagnosticsArea> ProvideAreas();

        /// <summary>
        /// Writes one ULS line; the text is written as given (data is what a real ULS would format into it).
        /// </summary>
        public void WriteTrace(uint id, SPDiagnosticsCategory category, TraceSeverity traceSeverity, string output, params object[] data)
        {
            // The id is dropped here; ULS records it with each line.
            Trace.WriteLine(string.Format("{0} {1}: {2}", traceSeverity, category.Name.Trim(), output), name);
        }
    }
}

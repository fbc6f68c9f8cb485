// Stand-in for Microsoft.SharePoint.Administration (server object model): a ULS category with its default severities.
namespace Microsoft.SharePoint.Administration
{
    public class SPDiagnosticsCategory
    {
        public SPDiagnosticsCategory(string name, TraceSeverity traceSeverity, EventSeverity eventSeverity)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}

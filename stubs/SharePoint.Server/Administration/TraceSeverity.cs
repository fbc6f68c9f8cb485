// Stand-in for Microsoft.SharePoint.Administration (server object model): the level of a ULS trace.
namespace Microsoft.SharePoint.Administration
{
    public enum TraceSeverity
    {
        Monitorable,
        High
    }
}

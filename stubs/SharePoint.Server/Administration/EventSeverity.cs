// Stand-in for Microsoft.SharePoint.Administration (server object model): the level of a ULS event.
namespace Microsoft.SharePoint.Administration
{
    public enum EventSeverity
    {
        Information,
        Error
    }
}

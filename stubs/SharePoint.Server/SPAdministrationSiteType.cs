// Stand-in for Microsoft.SharePoint (server object model): what a site collection administers.
namespace Microsoft.SharePoint
{
    public enum SPAdministrationSiteType
    {
        None,
        TenantAdministration
    }
}

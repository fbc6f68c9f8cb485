// Stand-in for Microsoft.SharePoint.Administration.Claims (SharePoint server object model): 002 imports the namespace but uses none of its types.
namespace Microsoft.SharePoint.Administration.Claims
{
    internal static class AdministrationClaimsNamespace
    {
    }
}

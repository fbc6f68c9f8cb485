// Stand-in for Microsoft.SharePoint (server object model): a right granted to an app.
namespace Microsoft.SharePoint
{
    public enum SPAppPrincipalPermissionKind
    {
        FullControl
    }
}

// Stand-in for the SharePoint Online tenant administration client (Microsoft.Online.SharePoint.*): SetSiteUserSingleValueProperty
// names these namespaces in usings but uses nothing from them; an internal marker type makes each namespace exist.
namespace Microsoft.Online.SharePoint.TenantAdministration
{
    internal static class NamespaceMarker
    {
    }
}

namespace Microsoft.Online.SharePoint.TenantManagement
{
    internal static class NamespaceMarker
    {
    }
}

// Stand-in for Microsoft.SharePoint (server object model): grants an app rights on a web and its site collection.
namespace Microsoft.SharePoint
{
    /// <summary>
    /// Grants are kept only on the app principal object: Permissions is keyed by the web or by its
    /// site collection, and AppOnlyWebs lists the webs where the app may call without a user.
    /// </summary>
    public class SPAppPrincipalPermissionsManager
    {
        private readonly SPWeb web;

        public SPAppPrincipalPermissionsManager(SPWeb web)
        {
            this.web = web;
        }

        public void UpdateAppOnlyPolicy(SPAppPrincipal appPrincipal, bool allowAppOnlyPolicy)
        {
            if (allowAppOnlyPolicy)
            {
                appPrincipal.AppOnlyWebs.Add(web);
            }
            else
            {
                appPrincipal.AppOnlyWebs.Remove(web);
            }
        }

        public void AddAppPrincipalToWeb(SPAppPrincipal appPrincipal, SPAppPrincipalPermissionKind right)
        {
            appPrincipal.Permissions[web] = right;
        }

        public void AddAppPrincipalToSite(SPAppPrincipal appPrincipal, SPAppPrincipalPermissionKind right)
        {
            appPrincipal.Permissions[web.Site] = right;
        }

        public void RemoveAppPrincipalPermissionFromWeb(SPAppPrincipal appPrincipal, bool appOnly)
        {
            appPrincipal.Permissions.Remove(web);
        }
    }
}

// Stand-in for Microsoft.SharePoint (server object model): finds the app principals registered in the web's farm.
using System.Linq;

namespace Microsoft.SharePoint
{
    public class SPAppPrincipalManager
    {
        private readonly SPWeb web;

        private SPAppPrincipalManager(SPWeb web)
        {
            this.web = web;
        }

        public static SPAppPrincipalManager GetManager(SPWeb web)
        {
            return new SPAppPrincipalManager(web);
        }

        public SPAppPrincipal LookupAppPrincipal(SPAppPrincipalIdentityProvider identityProvider, SPAppPrincipalName name)
        {
            return web.Site.WebApplication.Farm.AppPrincipals.FirstOrDefault(p => p.IdentityProvider == identityProvider && p.Name.Matches(name));
        }
    }
}

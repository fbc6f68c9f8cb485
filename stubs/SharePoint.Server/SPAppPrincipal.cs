// Stand-in for Microsoft.SharePoint (server object model): an app registered in the farm and what it was granted.
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    public class SPAppPrincipal
    {
        public SPAppPrincipal(SPAppPrincipalIdentityProvider identityProvider, SPAppPrincipalName name)
        {
            IdentityProvider = identityProvider;
            Name = name;
        }

        internal SPAppPrincipalIdentityProvider IdentityProvider { get; private set; }

        internal SPAppPrincipalName Name { get; private set; }

        /// <summary>
        /// The rights granted on each web or site collection (the key).
        /// </summary>
        public Dictionary<object, SPAppPrincipalPermissionKind> Permissions { get; } = new Dictionary<object, SPAppPrincipalPermissionKind>();

        /// <summary>
        /// The webs where the app may call without a user.
        /// </summary>
        public HashSet<SPWeb> AppOnlyWebs { get; } = new HashSet<SPWeb>();
    }
}

// Stand-in for Microsoft.SharePoint (server object model): who vouches for an app principal.
namespace Microsoft.SharePoint
{
    public class SPAppPrincipalIdentityProvider
    {
        private SPAppPrincipalIdentityProvider()
        {
        }

        public static SPAppPrincipalIdentityProvider External { get; } = new SPAppPrincipalIdentityProvider();
    }
}

// Stand-in for Microsoft.SharePoint.IdentityModel.OAuth2 (SharePoint's claims and OAuth assembly): 002 imports the namespace but uses none of its types.
namespace Microsoft.SharePoint.IdentityModel.OAuth2
{
    internal static class IdentityModelOAuth2Namespace
    {
    }
}

// Stand-in for Microsoft.SharePoint (server object model): the token of the user a site was opened for.
namespace Microsoft.SharePoint
{
    public class SPUserToken
    {
    }
}

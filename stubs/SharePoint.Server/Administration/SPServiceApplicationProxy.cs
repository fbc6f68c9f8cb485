// Stand-in for Microsoft.SharePoint.Administration (server object model): a web application's link to a service application.
namespace Microsoft.SharePoint.Administration
{
    public class SPServiceApplicationProxy
    {
    }
}

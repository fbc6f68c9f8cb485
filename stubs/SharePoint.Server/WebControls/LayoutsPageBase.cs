// Stand-in for Microsoft.SharePoint.WebControls (server object model): the base of pages under _layouts.
namespace Microsoft.SharePoint.WebControls
{
    public class LayoutsPageBase : System.Web.UI.Page
    {
    }
}

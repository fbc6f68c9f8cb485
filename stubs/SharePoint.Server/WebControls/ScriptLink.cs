// Stand-in for Microsoft.SharePoint.WebControls (server object model): the control that links a page's script files.
namespace Microsoft.SharePoint.WebControls
{
    public class ScriptLink : System.Web.UI.Control
    {
    }
}

// Stand-in for Microsoft.SharePoint.Client (CSOM): how deep a view looks into the folders of a list. The project's code
// names the type only (CamlQueryBuilder), no value of it.
namespace Microsoft.SharePoint.Client
{
    public enum ViewScope
    {
    }
}

// Stand-in for Microsoft.SharePoint.Client (CSOM): how deep a view looks into the folders of a list.
namespace Microsoft.SharePoint.Client
{
    public enum ViewScope
    {
        DefaultValue = 0,
        Recursive = 1,
        RecursiveAll = 2,
        FilesOnly = 3,
    }
}

// Stand-in for Microsoft.SharePoint.Client (CSOM): where a new list item goes.
namespace Microsoft.SharePoint.Client
{
    public class ListItemCreationInformation
    {
        public string FolderUrl { get; set; }
        public string LeafName { get; set; }
    }
}

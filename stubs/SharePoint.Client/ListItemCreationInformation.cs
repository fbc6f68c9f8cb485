// Stand-in for Microsoft.SharePoint.Client (CSOM): where a new list item goes, and what kind it is.
namespace Microsoft.SharePoint.Client
{
    public class ListItemCreationInformation
    {
        public string FolderUrl { get; set; }
        public string LeafName { get; set; }
        public FileSystemObjectType UnderlyingObjectType { get; set; }
    }
}

// Stand-in for Microsoft.SharePoint.Client (CSOM): whether a list item is a file, a folder or a plain item.
namespace Microsoft.SharePoint.Client
{
    public enum FileSystemObjectType
    {
        File = 0,
        Folder = 1,
    }
}

// Stand-in for SharePoint itself (the server behind Microsoft.SharePoint.Client): the file that stands for a list item
// that is no document (…/Lists/Tasks/1_.000, its FileRef), through which the item is found by its URL.
using System;
using System.Linq;

namespace Microsoft.SharePoint.Client.Farm
{
    internal partial class WebNode
    {
        private FileNode ItemFile(string serverRelativeUrl)
        {
            var list = FindListByUrl(serverRelativeUrl);
            var item = list == null ? null : list.Items.FirstOrDefault(i => i.FileNode == null && i.FolderNode == null && string.Equals(i.ServerRelativeUrl, serverRelativeUrl, StringComparison.OrdinalIgnoreCase));
            return item == null ? null : new FileNode(item.Folder, item.LeafName, new byte[0]) { Item = item };
        }
    }
}

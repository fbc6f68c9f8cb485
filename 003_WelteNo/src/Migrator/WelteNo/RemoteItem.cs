using Microsoft.SharePoint.Client;

namespace WelteNo
{
    /// <summary>
    /// A list item found by its URL, with the folder it is (for a folder item).
    /// </summary>
    public class RemoteItem
    {
        public RemoteItem(ListItem item, Folder folder)
        {
            Item = item;
            Folder = folder;
        }

        public ListItem Item { get; private set; }

        public Folder Folder { get; private set; }
    }
}

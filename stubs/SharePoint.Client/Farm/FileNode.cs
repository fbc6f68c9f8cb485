// Stand-in for SharePoint itself (the server behind Microsoft.SharePoint.Client): a file of the in-memory farm.
using System;

namespace Microsoft.SharePoint.Client.Farm
{
    internal class FileNode
    {
        public FileNode(FolderNode folder, string name, byte[] content)
        {
            Folder = folder;
            Name = name;
            Content = content;
        }

        public FolderNode Folder { get; set; }
        public string Name { get; set; }
        public byte[] Content { get; set; }
        public Guid UniqueId { get; } = Guid.NewGuid();
        public ItemNode Item { get; set; }
        public PrincipalNode CheckedOutBy { get; set; }
        public int MajorVersion { get; set; } = 1;
        public int MinorVersion { get; set; }
        public bool Published { get; set; } = true;
        public DateTime TimeCreated { get; } = DateTime.UtcNow;
        public DateTime TimeLastModified { get; set; } = DateTime.UtcNow;

        public string ServerRelativeUrl
        {
            get { return UrlUtility.Combine(Folder.ServerRelativeUrl, Name); }
        }

        public void Delete()
        {
            Folder.Files.Remove(this);
            if (Item != null) Item.List.Items.Remove(Item);
        }
    }
}

// Stand-in for SharePoint itself (the server behind Microsoft.SharePoint.Client): a file of the in-memory farm.
using System.IO;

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
        public ItemNode Item { get; set; }
        public PrincipalNode CheckedOutBy { get; set; }
        public int MajorVersion { get; set; } = 1;
        public int MinorVersion { get; set; }
        public bool Published { get; set; } = true;

        /// <summary>
        /// The content of a stream, read to its end.
        /// </summary>
        public static byte[] Read(Stream stream)
        {
            var content = new MemoryStream();
            stream.CopyTo(content);
            return content.ToArray();
        }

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

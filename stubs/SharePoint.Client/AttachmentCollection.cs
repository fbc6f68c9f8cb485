// Stand-in for Microsoft.SharePoint.Client (CSOM): the attachments of an in-memory list item.
using System;
using System.Linq;
using Microsoft.SharePoint.Client.Farm;

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// Lists the item's attachments from its in-memory node when resolved. Add reads the stream at
    /// once, but creates the file under Attachments/&lt;id&gt; only at ExecuteQuery, failing there
    /// if the item already has that name, ignoring case.
    /// </summary>
    public class AttachmentCollection : ClientObjectCollection<Attachment>
    {
        private readonly ListItem item;

        internal AttachmentCollection(ClientRuntimeContext context, ListItem item)
            : base(context, () => item.Node.Attachments.Select(a => new Attachment(context, () => item.Node, () => a)).ToList())
        {
            this.item = item;
        }

        /// <summary>
        /// Attaches a file; an item cannot have two attachments of one name.
        /// </summary>
        public Attachment Add(AttachmentCreationInformation attachmentCreationInfo)
        {
            var content = FileNode.Read(attachmentCreationInfo.ContentStream);
            var name = attachmentCreationInfo.FileName;
            FileNode created = null;
            Context.AddQuery(() =>
            {
                var node = item.Node;
                if (node.Attachments.Any(a => string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase)))
                    throw ServerErrors.FileExists(name);
                var folder = AttachmentFolder(node);
                created = new FileNode(folder, name, content);
                folder.Files.Add(created);
                node.Attachments.Add(created);
            });
            return new Attachment(Context, () => item.Node, () => created);
        }

        public Attachment GetByFileName(string fileName)
        {
            return new Attachment(Context, () => item.Node, () =>
            {
                var file = item.Node.Attachments.FirstOrDefault(a => string.Equals(a.Name, fileName, StringComparison.OrdinalIgnoreCase));
                if (file == null) throw ServerErrors.NotFound(fileName);
                return file;
            });
        }

        /// <summary>
        /// The folder Attachments/<id> of the item's list, made the first time it is needed; it has no list item.
        /// </summary>
        private static FolderNode AttachmentFolder(ItemNode item)
        {
            var parent = item.List.RootFolder;
            foreach (var name in new[] { "Attachments", item.Id.ToString() })
            {
                var folder = parent.Folders.FirstOrDefault(f => f.Name == name);
                if (folder == null)
                {
                    folder = new FolderNode(parent.Web, item.List, parent, name, UrlUtility.Combine(parent.ServerRelativeUrl, name));
                    parent.Folders.Add(folder);
                }
                parent = folder;
            }
            return parent;
        }
    }
}

// Stand-in for Microsoft.SharePoint.Client (CSOM): a file attached to an in-memory list item. Attachments are files
// of the list's folder Attachments/<item id>, as in SharePoint, so their URL opens them as files too.
using System;
using Microsoft.SharePoint.Client.Farm;

namespace Microsoft.SharePoint.Client
{
    public class Attachment : ClientObject
    {
        private readonly Func<ItemNode> item;

        internal Attachment(ClientRuntimeContext context, Func<ItemNode> item, Func<object> resolver) : base(context, resolver)
        {
            this.item = item;
        }

        internal FileNode Node
        {
            get { return NodeAs<FileNode>(); }
        }

        public string FileName { get { return Node.Name; } }
        public string ServerRelativeUrl { get { return Node.ServerRelativeUrl; } }

        public void DeleteObject()
        {
            Context.AddQuery(() => Remove(item(), Node));
        }

        /// <summary>
        /// The in-memory farm has no recycle bin: a recycled attachment is gone.
        /// </summary>
        public void RecycleObject()
        {
            DeleteObject();
        }

        internal static void Remove(ItemNode item, FileNode file)
        {
            item.Attachments.Remove(file);
            file.Folder.Files.Remove(file);
        }
    }
}

// Stand-in for Microsoft.SharePoint.Client (CSOM): a folder of the in-memory SharePoint.
using System;
using Microsoft.SharePoint.Client.Farm;

namespace Microsoft.SharePoint.Client
{
    public partial class Folder : ClientObject
    {
        internal Folder(ClientRuntimeContext context, Func<object> resolver) : base(context, resolver)
        {
        }

        internal FolderNode Node
        {
            get { return NodeAs<FolderNode>(); }
        }

        public string Name { get { return Node.Name; } }
        public string ServerRelativeUrl { get { return Node.ServerRelativeUrl; } }
        public Guid UniqueId { get { return Node.UniqueId; } }

        public FolderCollection Folders
        {
            get { return new FolderCollection(Context, this); }
        }

        public FileCollection Files
        {
            get { return new FileCollection(Context, this); }
        }

        public ListItem ListItemAllFields
        {
            get { return new ListItem(Context, () => Node.Item); }
        }

        public PropertyValues Properties
        {
            get { return new PropertyValues(Node.Properties); }
        }

        public void DeleteObject()
        {
            Context.AddQuery(() => Node.Delete());
        }
    }
}

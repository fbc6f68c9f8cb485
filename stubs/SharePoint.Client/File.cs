// Stand-in for Microsoft.SharePoint.Client (CSOM): a file of the in-memory SharePoint.
using System;
using System.IO;
using Microsoft.SharePoint.Client.Farm;

namespace Microsoft.SharePoint.Client
{
    public partial class File : ClientObject
    {
        internal File(ClientRuntimeContext context, Func<object> resolver) : base(context, resolver)
        {
        }

        internal FileNode Node
        {
            get { return NodeAs<FileNode>(); }
        }

        public string Name { get { return Node.Name; } }
        public string ServerRelativeUrl { get { return Node.ServerRelativeUrl; } }
        public bool Exists { get { return ResolveNode() != null; } }
        public long Length { get { return Node.Content.LongLength; } }

        public ListItem ListItemAllFields
        {
            get { return new ListItem(Context, () => Node.Item); }
        }

        public ClientResult<Stream> OpenBinaryStream()
        {
            var result = new ClientResult<Stream>();
            Context.AddQuery(() =>
            {
                var stream = new MemoryStream();
                stream.Write(Node.Content, 0, Node.Content.Length);
                stream.Position = 0;
                result.Value = stream;
            });
            return result;
        }

        public void DeleteObject()
        {
            Context.AddQuery(() => Node.Delete());
        }

        /// <summary>
        /// The in-memory farm has no recycle bin: a recycled file is gone.
        /// </summary>
        public ClientResult<Guid> Recycle()
        {
            // The returned result never gets a value, unlike CSOM, which gives the id of the
            // recycle bin item.
            DeleteObject();
            return new ClientResult<Guid>();
        }
    }
}

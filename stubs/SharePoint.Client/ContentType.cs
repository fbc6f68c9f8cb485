// Stand-in for Microsoft.SharePoint.Client (CSOM): a content type of an in-memory web or list.
using System;
using Microsoft.SharePoint.Client.Farm;

namespace Microsoft.SharePoint.Client
{
    public partial class ContentType : ClientObject
    {
        internal ContentType(ClientRuntimeContext context, Func<object> resolver) : base(context, resolver)
        {
        }

        internal ContentTypeNode Node
        {
            get { return NodeAs<ContentTypeNode>(); }
        }

        public ContentTypeId Id { get { return new ContentTypeId(Node.Id); } }
        public string StringId { get { return Node.Id; } }
        public string Name { get { return Node.Name; } }
        public string Description { get { return Node.Description; } }
        public string Group { get { return Node.Group; } }

        public FieldLinkCollection FieldLinks
        {
            get { return new FieldLinkCollection(Context, this); }
        }

        /// <summary>
        /// Field links are saved as they are added; nothing is left to push down to child content types here.
        /// </summary>
        public void Update(bool updateChildren)
        {
            Context.AddQuery(() => ResolveNode());
        }
    }
}

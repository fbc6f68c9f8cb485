// Stand-in for Microsoft.SharePoint.Client (CSOM): the content types of an in-memory web or list.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client.Farm;

namespace Microsoft.SharePoint.Client
{
    public class ContentTypeCollection : ClientObjectCollection<ContentType>
    {
        private readonly Func<List<ContentTypeNode>> contentTypes;
        private readonly Func<List<ContentTypeNode>> webContentTypes;
        private readonly Func<ListNode> list;

        internal ContentTypeCollection(ClientRuntimeContext context, Func<List<ContentTypeNode>> contentTypes, Func<List<ContentTypeNode>> webContentTypes, Func<ListNode> list = null)
            : base(context, () => contentTypes().Select(c => new ContentType(context, () => c)).ToList())
        {
            this.contentTypes = contentTypes;
            this.webContentTypes = webContentTypes;
            this.list = list;
        }

        public ContentType GetById(string contentTypeId)
        {
            return new ContentType(Context, () => contentTypes().FirstOrDefault(c => string.Equals(c.Id, contentTypeId, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// A new content type, its id the parent's id followed by "00" and a new GUID; the name must be new.
        /// </summary>
        public ContentType Add(ContentTypeCreationInformation parameters)
        {
            ContentTypeNode created = null;
            Context.AddQuery(() =>
            {
                if (contentTypes().Any(c => string.Equals(c.Name, parameters.Name, StringComparison.OrdinalIgnoreCase)))
                    throw new ServerException(string.Format("A duplicate content type \"{0}\" was found.", parameters.Name), "Microsoft.SharePoint.SPException", -2146232832);
                var parent = parameters.ParentContentType == null ? webContentTypes().First() : parameters.ParentContentType.Node;
                created = new ContentTypeNode(parent.Id + "00" + Guid.NewGuid().ToString("N").ToUpperInvariant(), parameters.Name, parameters.Group, parent)
                {
                    Description = parameters.Description,
                };
                contentTypes().Add(created);
            });
            return new ContentType(Context, () => created);
        }

        /// <summary>
        /// Adds a web content type to a list, as a child of it, and the type's columns to the list's fields.
        /// </summary>
        public ContentType AddExistingContentType(ContentType contentType)
        {
            ContentTypeNode created = null;
            Context.AddQuery(() =>
            {
                var source = contentType.Node;
                created = contentTypes().FirstOrDefault(c => c.Parent == source);
                if (created != null) return;
                created = new ContentTypeNode(source.Id + "00" + Guid.NewGuid().ToString("N").ToUpperInvariant(), source.Name, source.Group, source) { Description = source.Description };
                contentTypes().Add(created);
                var fields = list().Fields;
                fields.AddRange(list().Web.Fields.Where(f => source.FieldLinks.Contains(f.InternalName) && !fields.Any(l => l.InternalName == f.InternalName))
                    .Select(f => FieldNode.FromSchema(f.SchemaXml)).ToList());
            });
            return new ContentType(Context, () => created);
        }
    }
}

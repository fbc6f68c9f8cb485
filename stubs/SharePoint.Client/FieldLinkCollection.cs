// Stand-in for Microsoft.SharePoint.Client (CSOM): the fields of an in-memory content type.
using System.Linq;

namespace Microsoft.SharePoint.Client
{
    public class FieldLinkCollection : ClientObjectCollection<FieldLink>
    {
        private readonly ContentType contentType;

        internal FieldLinkCollection(ClientRuntimeContext context, ContentType contentType)
            : base(context, () => contentType.Node.FieldLinks.Select(n => new FieldLink(context, () => n)).ToList())
        {
            this.contentType = contentType;
        }

        public FieldLink Add(FieldLinkCreationInformation parameters)
        {
            Context.AddQuery(() =>
            {
                var name = parameters.Field.InternalName;
                if (!contentType.Node.FieldLinks.Contains(name)) contentType.Node.FieldLinks.Add(name);
            });
            return new FieldLink(Context, () => parameters.Field.InternalName);
        }
    }
}

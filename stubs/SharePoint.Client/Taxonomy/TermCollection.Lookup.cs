// Stand-in for Microsoft.SharePoint.Client.Taxonomy (CSOM): finding a term among the terms of a term set or term.
using System;
using System.Linq;
using Microsoft.SharePoint.Client.Farm;

namespace Microsoft.SharePoint.Client.Taxonomy
{
    public partial class TermCollection
    {
        private readonly Func<TermNode> parent;

        internal TermCollection(ClientRuntimeContext context, Func<TermNode> parent)
            : this(context, () => parent().Children.Select(t => new Term(context, () => t)))
        {
            this.parent = parent;
        }

        public Term GetById(Guid id)
        {
            return new Term(Context, TermNode.Child(parent, id, null, n => ServerErrors.TermItemNotFound("Term", n)));
        }

        public Term GetByName(string name)
        {
            return new Term(Context, TermNode.Child(parent, null, name, n => ServerErrors.TermItemNotFound("Term", n)));
        }
    }
}

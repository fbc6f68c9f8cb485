// Stand-in for Microsoft.SharePoint.Client.Taxonomy (CSOM): the term sets of a group of the in-memory term store.
using System;
using System.Linq;
using Microsoft.SharePoint.Client.Farm;

namespace Microsoft.SharePoint.Client.Taxonomy
{
    public class TermSetCollection : ClientObjectCollection<TermSet>
    {
        private readonly Func<TermNode> group;

        internal TermSetCollection(ClientRuntimeContext context, Func<TermNode> group)
            : base(context, () => group().Children.Select(s => new TermSet(context, () => s)).ToList())
        {
            this.group = group;
        }

        public TermSet GetById(Guid id)
        {
            return new TermSet(Context, TermNode.Child(group, id, null, ServerErrors.TermSetNotFound));
        }

        public TermSet GetByName(string name)
        {
            return new TermSet(Context, TermNode.Child(group, null, name, ServerErrors.TermSetNotFound));
        }
    }
}

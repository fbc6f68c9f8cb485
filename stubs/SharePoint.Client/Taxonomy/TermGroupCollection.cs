// Stand-in for Microsoft.SharePoint.Client.Taxonomy (CSOM): the groups of the in-memory term store.
using System;
using System.Linq;
using Microsoft.SharePoint.Client.Farm;

namespace Microsoft.SharePoint.Client.Taxonomy
{
    public class TermGroupCollection : ClientObjectCollection<TermGroup>
    {
        private readonly Func<TermNode> store;

        internal TermGroupCollection(ClientRuntimeContext context, Func<TermNode> store)
            : base(context, () => store().Children.Select(g => new TermGroup(context, () => g)).ToList())
        {
            this.store = store;
        }

        public TermGroup GetById(Guid id)
        {
            return new TermGroup(Context, TermNode.Child(store, id, null, n => ServerErrors.TermItemNotFound("Term group", n)));
        }

        public TermGroup GetByName(string name)
        {
            return new TermGroup(Context, TermNode.Child(store, null, name, n => ServerErrors.TermItemNotFound("Term group", n)));
        }
    }
}

// Stand-in for Microsoft.SharePoint.Client.Taxonomy (CSOM): the term stores of the in-memory farm (it has one).
using System;
using System.Collections.Generic;
using Microsoft.SharePoint.Client.Farm;

namespace Microsoft.SharePoint.Client.Taxonomy
{
    public class TermStoreCollection : ClientObjectCollection<TermStore>
    {
        internal TermStoreCollection(ClientRuntimeContext context, Func<IEnumerable<TermStore>> stores) : base(context, stores)
        {
        }

        public TermStore GetById(Guid id)
        {
            return new TermStore(Context, () =>
            {
                if (id != TermNode.Store.Id) throw ServerErrors.Argument(string.Format("The term store {0} does not exist.", id));
                return TermNode.Store;
            });
        }
    }
}

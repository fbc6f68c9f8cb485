// Stand-in for Microsoft.SharePoint.Client.Taxonomy (CSOM): the term stores of the in-memory farm (it has one).
using System;
using Microsoft.SharePoint.Client.Farm;

namespace Microsoft.SharePoint.Client.Taxonomy
{
    public class TermStoreCollection : ClientObjectCollection<TermStore>
    {
        /// <summary>
        /// Always holds the one store TermNode.Store, where a real taxonomy session can list
        /// several.
        /// </summary>
        internal TermStoreCollection(ClientRuntimeContext context)
            : base(context, () => new[] { new TermStore(context, () => TermNode.Store) })
        {
        }

        public TermStore GetById(Guid id)
        {
            return Find(id.ToString(), () => TermNode.Store.Id == id);
        }

        public TermStore GetByName(string name)
        {
            return Find(name, () => string.Equals(TermNode.Store.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        private TermStore Find(string name, Func<bool> match)
        {
            return new TermStore(Context, () =>
            {
                if (!match()) throw ServerErrors.TermItemNotFound("Term store", name);
                return TermNode.Store;
            });
        }
    }
}

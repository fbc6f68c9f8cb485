// Stand-in for Microsoft.SharePoint.Client.Taxonomy (CSOM): adding a term to a term set or term of the in-memory
// term store.
using System;

namespace Microsoft.SharePoint.Client.Taxonomy
{
    public partial class TermSetItem
    {
        public Term CreateTerm(string name, int lcid, Guid newTermId)
        {
            Farm.TermNode created = null;
            Context.AddQuery(() => created = Node.Add(name, newTermId, lcid));
            return new Term(Context, () => created);
        }
    }
}

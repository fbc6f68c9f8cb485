// Stand-in for Microsoft.SharePoint.Client.Taxonomy (CSOM): a group of the in-memory term store.
using System;

namespace Microsoft.SharePoint.Client.Taxonomy
{
    public class TermGroup : TaxonomyItem
    {
        internal TermGroup(ClientRuntimeContext context, Func<object> resolver) : base(context, resolver)
        {
        }

        public string Description
        {
            get { return Node.Description; }
            set { Context.AddQuery(() => Node.Description = value); }
        }

        public TermSetCollection TermSets
        {
            get { return new TermSetCollection(Context, () => Node); }
        }

        public TermSet CreateTermSet(string name, Guid newTermSetId, int lcid)
        {
            Farm.TermNode created = null;
            Context.AddQuery(() => created = Node.Add(name, newTermSetId, lcid));
            return new TermSet(Context, () => created);
        }
    }
}

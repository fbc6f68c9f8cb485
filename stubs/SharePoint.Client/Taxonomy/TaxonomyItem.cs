// Stand-in for Microsoft.SharePoint.Client.Taxonomy (CSOM): an item of the in-memory term store.
using System;
using Microsoft.SharePoint.Client.Farm;

namespace Microsoft.SharePoint.Client.Taxonomy
{
    public partial class TaxonomyItem : ClientObject
    {
        internal TaxonomyItem(ClientRuntimeContext context, Func<object> resolver) : base(context, resolver)
        {
        }

        internal TermNode Node
        {
            get { return NodeAs<TermNode>(); }
        }

        public Guid Id { get { return Node.Id; } }
        public string Name
        {
            get { return Node.Name; }
            // Applied at ExecuteQuery here; SharePoint also needs TermStore.CommitAll.
            set { Context.AddQuery(() => Node.Name = value); }
        }
    }
}

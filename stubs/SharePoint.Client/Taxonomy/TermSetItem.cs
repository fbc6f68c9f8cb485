// Stand-in for Microsoft.SharePoint.Client.Taxonomy (CSOM): a term set or term of the in-memory term store.
using System;
using System.Linq;

namespace Microsoft.SharePoint.Client.Taxonomy
{
    public partial class TermSetItem : TaxonomyItem
    {
        internal TermSetItem(ClientRuntimeContext context, Func<object> resolver) : base(context, resolver)
        {
        }

        public TermCollection Terms
        {
            get { return new TermCollection(Context, () => Node); }
        }
    }
}

// Stand-in for Microsoft.SharePoint.Client.Taxonomy (CSOM): the term store of the in-memory farm.
using System;
using System.Linq;

namespace Microsoft.SharePoint.Client.Taxonomy
{
    public partial class TermStore : TaxonomyItem
    {
        internal TermStore(ClientRuntimeContext context, Func<object> resolver) : base(context, resolver)
        {
        }

        public TermSet HashTagsTermSet
        {
            get { return new TermSet(Context, () => Node.Children.First(g => g.Name == "System").Children.First(s => s.Name == "Hashtags")); }
        }
    }
}

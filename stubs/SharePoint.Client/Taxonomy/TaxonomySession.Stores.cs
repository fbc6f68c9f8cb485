// Stand-in for Microsoft.SharePoint.Client.Taxonomy (CSOM): the term stores of the in-memory managed metadata service.
using System;
using Microsoft.SharePoint.Client.Farm;

namespace Microsoft.SharePoint.Client.Taxonomy
{
    public partial class TaxonomySession
    {
        public TermStoreCollection TermStores
        {
            get { return new TermStoreCollection(Context); }
        }
    }
}

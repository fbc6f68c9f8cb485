// Stand-in for Microsoft.SharePoint.Client.Taxonomy (CSOM): the in-memory managed metadata service.
using System;
using Microsoft.SharePoint.Client.Farm;

namespace Microsoft.SharePoint.Client.Taxonomy
{
    public partial class TaxonomySession : ClientObject
    {
        private TaxonomySession(ClientRuntimeContext context) : base(context, () => TermNode.Store)
        {
        }

        public static TaxonomySession GetTaxonomySession(ClientRuntimeContext context)
        {
            return new TaxonomySession(context);
        }

        public TermStore GetDefaultKeywordsTermStore()
        {
            return new TermStore(Context, () => TermNode.Store);
        }

        /// <summary>
        /// Same single store as the keywords one here; SharePoint may differ.
        /// </summary>
        public TermStore GetDefaultSiteCollectionTermStore()
        {
            return new TermStore(Context, () => TermNode.Store);
        }
    }
}

using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;

namespace FenmeBex.Activities.Common
{
    public static partial class SpExtensions
    {
        /// <summary>
        /// The managed metadata service of a site collection.
        /// </summary>
        public static TaxonomySession GetTaxonomySession(this Site site)
        {
            return TaxonomySession.GetTaxonomySession(site.Context);
        }
    }
}

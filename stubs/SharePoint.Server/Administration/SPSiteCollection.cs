// Stand-in for Microsoft.SharePoint.Administration (server object model): the site collections of a web application.
using System.Collections.Generic;

namespace Microsoft.SharePoint.Administration
{
    public class SPSiteCollection : List<SPSite>
    {
        private readonly SPWebApplication webApplication;

        internal SPSiteCollection(SPWebApplication webApplication)
        {
            this.webApplication = webApplication;
        }

        public SPSite Add(string siteUrl, string ownerLogin, string ownerEmail)
        {
            var site = new SPSite(webApplication, siteUrl);
            Add(site);
            return site;
        }
    }
}

// Stand-in for Microsoft.SharePoint (server object model): a site collection of a web application in the in-memory farm.
using System;
using System.Linq;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    public class SPSite : IDisposable
    {
        internal SPSite(SPWebApplication webApplication, string serverRelativeUrl)
        {
            WebApplication = webApplication;
            ServerRelativeUrl = serverRelativeUrl;
            UserToken = new SPUserToken();
        }

        /// <summary>
        /// Opens the site collection of SPFarm.Local whose URL is the longest start of the given URL.
        /// </summary>
        public SPSite(string requestUrl)
        {
            var site = SPFarm.Local.Services.OfType<SPWebService>().SelectMany(s => s.WebApplications).SelectMany(a => a.Sites)
                .Where(s => requestUrl.StartsWith(s.Url, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(s => s.Url.Length).FirstOrDefault();
            if (site == null)
            {
                throw new System.IO.FileNotFoundException("No site collection at " + requestUrl);
            }
            WebApplication = site.WebApplication;
            ServerRelativeUrl = site.ServerRelativeUrl;
            SiteSubscription = site.SiteSubscription;
            UserToken = new SPUserToken();
        }

        public SPWebApplication WebApplication { get; private set; }

        public string ServerRelativeUrl { get; private set; }

        public SPAdministrationSiteType AdministrationSiteType { get; set; }

        public SPSiteSubscription SiteSubscription { get; private set; }

        public SPUserToken UserToken { get; private set; }

        private string Url
        {
            get { return WebApplication.Url.TrimEnd('/') + ServerRelativeUrl; }
        }

        public void Delete()
        {
            WebApplication.Sites.RemoveAll(s => s.ServerRelativeUrl == ServerRelativeUrl);
        }

        /// <summary>
        /// Dispose does nothing in this stub, whereas the server class releases the unmanaged
        /// resources that an open SPSite holds.
        /// </summary>
        public void Dispose()
        {
        }
    }
}

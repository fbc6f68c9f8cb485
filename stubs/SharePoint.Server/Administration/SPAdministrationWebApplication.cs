// Stand-in for Microsoft.SharePoint.Administration (server object model): the Central Administration web application.
using System.Linq;

namespace Microsoft.SharePoint.Administration
{
    public class SPAdministrationWebApplication : SPWebApplication
    {
        public SPAdministrationWebApplication(SPFarm farm, string url) : base(farm, url)
        {
        }

        /// <summary>
        /// The Central Administration web application of SPFarm.Local.
        /// </summary>
        public static SPAdministrationWebApplication Local
        {
            get { return SPFarm.Local.Services.OfType<SPWebService>().SelectMany(s => s.WebApplications).OfType<SPAdministrationWebApplication>().FirstOrDefault(); }
        }
    }
}

// Stand-in for Microsoft.SharePoint.Administration (server object model): a web application of the in-memory farm,
// with its property bag, site collections, service proxies and web.config.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;

namespace Microsoft.SharePoint.Administration
{
    public class SPWebApplication
    {
        public SPWebApplication(SPFarm farm, string url)
        {
            Farm = farm;
            Url = url;
            Sites = new SPSiteCollection(this);
            // Starts from this bare configuration, not the web.config that SharePoint keeps on
            // disk.
            WebConfig.LoadXml("<configuration><system.webServer><modules /></system.webServer></configuration>");
        }

        internal string Url { get; private set; }

        internal List<SPWebConfigModification> AppliedModifications { get; } = new List<SPWebConfigModification>();

        public SPFarm Farm { get; private set; }

        public Hashtable Properties { get; } = new Hashtable();

        public Collection<SPWebConfigModification> WebConfigModifications { get; } = new Collection<SPWebConfigModification>();

        /// <summary>
        /// The web.config as ApplyWebConfigModifications left it.
        /// </summary>
        public XmlDocument WebConfig { get; } = new XmlDocument();

        public SPClientCallableSettings ClientCallableSettings { get; } = new SPClientCallableSettings();

        public SPSiteCollection Sites { get; private set; }

        public SPServiceApplicationProxyGroup ServiceApplicationProxyGroup { get; } = new SPServiceApplicationProxyGroup();

        /// <summary>
        /// Saves the settings: the in-memory farm is its own configuration database.
        /// </summary>
        public void Update()
        {
        }
    }
}

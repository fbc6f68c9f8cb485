// Stand-in for Microsoft.SharePoint.Administration (server object model): the service application proxies of a web application.
using System.Collections.Generic;

namespace Microsoft.SharePoint.Administration
{
    public class SPServiceApplicationProxyGroup
    {
        public List<SPServiceApplicationProxy> DefaultProxies { get; } = new List<SPServiceApplicationProxy>();

        public List<SPServiceApplicationProxy> Proxies { get; } = new List<SPServiceApplicationProxy>();
    }
}

// Stand-in for Microsoft.SharePoint.Administration (server object model): what the client object model may call.
using System.Collections.ObjectModel;

namespace Microsoft.SharePoint.Administration
{
    public class SPClientCallableSettings
    {
        public Collection<SPClientCallableProxyLibrary> ProxyLibraries { get; } = new Collection<SPClientCallableProxyLibrary>();
    }
}

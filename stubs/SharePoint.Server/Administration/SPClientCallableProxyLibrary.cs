// Stand-in for Microsoft.SharePoint.Administration (server object model): an assembly the client object model may call.
namespace Microsoft.SharePoint.Administration
{
    public class SPClientCallableProxyLibrary
    {
        public string AssemblyName { get; set; }

        public bool SupportAppAuthentication { get; set; }
    }
}

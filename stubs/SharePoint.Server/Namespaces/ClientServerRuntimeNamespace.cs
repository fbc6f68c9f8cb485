// Stand-in for Microsoft.SharePoint.Client.ServerRuntime (SharePoint's client service runtime): 002 imports the namespace but uses none of its types.
namespace Microsoft.SharePoint.Client.ServerRuntime
{
    internal static class ClientServerRuntimeNamespace
    {
    }
}

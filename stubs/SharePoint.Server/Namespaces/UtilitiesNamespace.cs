// Stand-in for Microsoft.SharePoint.Utilities (SharePoint server object model): 002 imports the namespace but uses none of its types.
namespace Microsoft.SharePoint.Utilities
{
    internal static class UtilitiesNamespace
    {
    }
}

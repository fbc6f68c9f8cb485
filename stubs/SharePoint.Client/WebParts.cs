// Stand-in for Microsoft.SharePoint.Client.WebParts (CSOM): files import the namespace but use nothing from it; an
// internal marker type makes it exist.
namespace Microsoft.SharePoint.Client.WebParts
{
    internal static class NamespaceMarker
    {
    }
}

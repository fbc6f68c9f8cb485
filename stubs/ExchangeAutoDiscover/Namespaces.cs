// Stand-in for the ExchangeAutoDiscover namespace (an Exchange autodiscover client library, not served): a project file
// names it in a using but uses nothing from it; an internal marker type makes it exist.
namespace ExchangeAutoDiscover
{
    internal static class NamespaceMarker
    {
    }
}

// Stand-in for ActiveDs (the Active DS Type Library, Windows COM interop): a file imports the namespace but uses
// nothing from it; an internal marker type makes it exist.
namespace ActiveDs
{
    internal static class NamespaceMarker
    {
    }
}

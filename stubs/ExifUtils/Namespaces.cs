// Stand-in for the ExifUtils library: SetSiteUserSingleValueProperty names its namespace in a using but uses nothing
// from it; an internal marker type makes the namespace exist.
namespace ExifUtils
{
    internal static class NamespaceMarker
    {
    }
}

// Stand-in for Rebex.Security.Certificates (Rebex is paid and not to be used): the project's files name this
// namespace in a using but use nothing from it; an internal marker type makes it exist.
namespace Rebex.Security.Certificates
{
    internal static class NamespaceMarker
    {
    }
}

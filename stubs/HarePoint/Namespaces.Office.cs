// Stand-in for the maker's HarePoint.* assemblies, which nothing may be fetched for: the Word and Office document
// actions name these namespaces in usings but use nothing from them; an internal marker type makes each exist.
namespace HarePoint.ServiceHost
{
    internal static class NamespaceMarker
    {
    }
}

namespace HarePoint.Workflow
{
    internal static class NamespaceMarker
    {
    }
}

namespace HarePoint.Algorithms
{
    internal static class NamespaceMarker
    {
    }
}

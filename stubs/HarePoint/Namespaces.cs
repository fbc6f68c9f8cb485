// Stand-in for the maker's HarePoint.* assemblies, which nothing may be fetched for: the project's files name these
// namespaces in usings but use nothing from them; an internal marker type makes each namespace exist.
namespace HarePoint.SharePoint.Activities.DTO
{
    internal static class NamespaceMarker
    {
    }
}

// Stand-in for the HWE2013Common assembly, which is not in the tree: the project's files name these namespaces in
// usings but use nothing from them; an internal marker type makes each namespace exist.
namespace HWE2013Common.EscCommon.SharepointCore.AD
{
    internal static class NamespaceMarker
    {
    }
}

namespace HWE2013Common.Utils
{
    internal static class NamespaceMarker
    {
    }
}

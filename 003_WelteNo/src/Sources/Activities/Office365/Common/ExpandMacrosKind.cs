/*
 * Two-way choice of whether macros in a value are expanded.
 */
namespace WelteNo
{
    enum ExpandMacrosKind
    {
        DontExpand,
        Expand,
    }
}

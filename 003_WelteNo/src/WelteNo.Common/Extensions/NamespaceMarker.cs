namespace WelteNo.Common.Extensions
{
    /// <summary>
    /// Files import WelteNo.Common.Extensions but use nothing from it; this marker makes the namespace exist.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}

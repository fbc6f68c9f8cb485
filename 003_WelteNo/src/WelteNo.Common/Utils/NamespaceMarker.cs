namespace WelteNo.Common.Utils
{
    /// <summary>
    /// Files import WelteNo.Common.Utils but use nothing from it; this marker makes the namespace exist.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}

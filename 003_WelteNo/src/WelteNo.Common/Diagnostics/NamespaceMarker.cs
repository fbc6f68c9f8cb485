namespace WelteNo.Common.Diagnostics
{
    /// <summary>
    /// Files import WelteNo.Common.Diagnostics but use nothing from it; this marker makes the namespace exist.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}

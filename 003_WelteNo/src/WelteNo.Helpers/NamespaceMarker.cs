namespace WelteNo.Helpers
{
    /// <summary>
    /// The workflow actions (StartWorkflow, TerminateWorkflow) import this namespace and use nothing from it.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}

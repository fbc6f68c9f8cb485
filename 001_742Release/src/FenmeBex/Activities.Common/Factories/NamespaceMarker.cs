namespace FenmeBex.Activities.Common.Factories
{
    /// <summary>
    /// The workflow actions (StartWorkflow, TerminateWorkflow) import this namespace; their contexts come from the
    /// action base (GetContextCreateFactory), so it holds nothing else.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}

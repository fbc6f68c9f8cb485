// Stand-in for System.Management.Automation.Runspaces.PipelineState (PowerShell; it does not run on Mono).
namespace System.Management.Automation.Runspaces
{
    public enum PipelineState
    {
        NotStarted = 0,
        Failed = 5,
        Completed,
    }
}

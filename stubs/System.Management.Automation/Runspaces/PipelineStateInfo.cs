// Stand-in for System.Management.Automation.Runspaces.PipelineStateInfo (PowerShell; it does not run on Mono): how a
// pipeline ended, and why when it failed.
namespace System.Management.Automation.Runspaces
{
    public class PipelineStateInfo
    {
        internal PipelineStateInfo(PipelineState state, Exception reason)
        {
            State = state;
            Reason = reason;
        }

        public PipelineState State { get; private set; }

        public Exception Reason { get; private set; }
    }
}

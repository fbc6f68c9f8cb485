// Stand-in for System.Management.Automation.Runspaces.Pipeline (PowerShell; it does not run on Mono): it takes the
// scripts of a runspace; invoking it fails the way a PowerShell pipeline fails, with the reason written to its errors,
// because no PowerShell engine runs here.
using System.Collections.ObjectModel;

namespace System.Management.Automation.Runspaces
{
    public class Pipeline : IDisposable
    {
        internal Pipeline(Runspace runspace)
        {
            Runspace = runspace;
            Commands = new CommandCollection();
            Output = new PipelineReader<PSObject>();
            Error = new PipelineReader<object>();
            PipelineStateInfo = new PipelineStateInfo(PipelineState.NotStarted, null);
        }

        public Runspace Runspace { get; private set; }

        public CommandCollection Commands { get; private set; }

        public PipelineReader<PSObject> Output { get; private set; }

        public PipelineReader<object> Error { get; private set; }

        public PipelineStateInfo PipelineStateInfo { get; private set; }

        public Collection<PSObject> Invoke()
        {
            var reason = new RuntimeException("PowerShell does not run on this machine: the script was not run.");
            Error.Write(new ErrorRecord(reason));
            PipelineStateInfo = new PipelineStateInfo(PipelineState.Failed, reason);
            return new Collection<PSObject>();
        }

        public void Dispose()
        {
        }
    }
}

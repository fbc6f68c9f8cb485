// Stand-in for System.Management.Automation.ErrorRecord (PowerShell; it does not run on Mono): an error written to
// the pipeline, with the place in the script where it happened when there is one.
namespace System.Management.Automation
{
    public class ErrorRecord
    {
        public ErrorRecord(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }

        public InvocationInfo InvocationInfo { get; private set; }

        public override string ToString()
        {
            return Exception.Message;
        }
    }
}

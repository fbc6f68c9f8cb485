// Stand-in for System.Management.Automation.RuntimeException (PowerShell; it does not run on Mono): a script failure.
namespace System.Management.Automation
{
    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message)
        {
        }
    }
}

// Stand-in for System.Management.Automation.InvocationInfo (PowerShell; it does not run on Mono): where in a script
// a command ran.
namespace System.Management.Automation
{
    public class InvocationInfo
    {
        /// <summary>
        /// Always null in this stub; in PowerShell it gives where in the script the command ran.
        /// </summary>
        public string PositionMessage { get; private set; }
    }
}

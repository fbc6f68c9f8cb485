// Stand-in for System.Management.Automation.Host.PSHostRawUserInterface (PowerShell; it does not run on Mono): the
// console buffer of a host; nothing here reads it.
namespace System.Management.Automation.Host
{
    public abstract class PSHostRawUserInterface
    {
    }
}

// Stand-in for System.Management.Automation.ProgressRecord (PowerShell; it does not run on Mono): a progress report
// that a host may show.
namespace System.Management.Automation
{
    public class ProgressRecord
    {
    }
}

// Stand-in for System.Management.Automation.PSCredential (PowerShell; it does not run on Mono): the answer to a
// credential prompt, which the hosts here never give.
namespace System.Management.Automation
{
    public class PSCredential
    {
    }
}

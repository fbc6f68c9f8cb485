// Stand-in for System.Management.Automation.Host.ChoiceDescription (PowerShell; it does not run on Mono): a choice a
// script offers.
namespace System.Management.Automation.Host
{
    public class ChoiceDescription
    {
    }
}

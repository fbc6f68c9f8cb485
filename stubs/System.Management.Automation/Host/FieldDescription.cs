// Stand-in for System.Management.Automation.Host.FieldDescription (PowerShell; it does not run on Mono): a field a
// script prompts for.
namespace System.Management.Automation.Host
{
    public class FieldDescription
    {
    }
}

// Stand-in for System.Management.Automation.PSCredentialUIOptions (PowerShell; it does not run on Mono).
namespace System.Management.Automation
{
    [Flags]
    public enum PSCredentialUIOptions
    {
        None = 0,
        Default = 1,
    }
}

// Stand-in for System.Management.Automation.PSCredentialTypes (PowerShell; it does not run on Mono).
namespace System.Management.Automation
{
    [Flags]
    public enum PSCredentialTypes
    {
        Generic = 1,
        Domain = 2,
        Default = Generic | Domain,
    }
}

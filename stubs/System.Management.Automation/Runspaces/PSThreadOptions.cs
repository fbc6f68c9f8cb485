// Stand-in for System.Management.Automation.Runspaces.PSThreadOptions (PowerShell; it does not run on Mono).
namespace System.Management.Automation.Runspaces
{
    public enum PSThreadOptions
    {
        Default = 0,
        UseCurrentThread = 3,
    }
}

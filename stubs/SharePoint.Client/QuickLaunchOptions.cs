// Stand-in for Microsoft.SharePoint.Client (CSOM): whether a new list shows on the quick launch. The project's code
// names the default value Default.
namespace Microsoft.SharePoint.Client
{
    public enum QuickLaunchOptions
    {
        Default = 2,
    }
}

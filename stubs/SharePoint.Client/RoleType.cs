// Stand-in for Microsoft.SharePoint.Client (CSOM): the kinds of permission levels the callers tell apart.
namespace Microsoft.SharePoint.Client
{
    public enum RoleType
    {
        None = 0,
        Administrator = 5,
    }
}

// Stand-in for Microsoft.SharePoint.Client (CSOM): the permission levels of an in-memory web.
namespace Microsoft.SharePoint.Client
{
    public partial class Web
    {
        public RoleDefinitionCollection RoleDefinitions
        {
            get { return new RoleDefinitionCollection(Context, () => Node); }
        }
    }
}

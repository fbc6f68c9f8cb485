// Stand-in for Microsoft.SharePoint.Client.UserProfiles (CSOM): the user profiles of the in-memory SharePoint.
namespace Microsoft.SharePoint.Client.UserProfiles
{
    public partial class PeopleManager : ClientObject
    {
        public PeopleManager(ClientRuntimeContext context) : base(context)
        {
        }
    }
}

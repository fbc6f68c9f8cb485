// Stand-in for Microsoft.SharePoint.Client (CSOM): making a SharePoint group of an in-memory web; the user who makes
// it owns it.
using Microsoft.SharePoint.Client.Farm;

namespace Microsoft.SharePoint.Client
{
    public partial class GroupCollection
    {
        public Group Add(GroupCreationInformation parameters)
        {
            PrincipalNode created = null;
            Context.AddQuery(() =>
            {
                created = web.AddGroup(parameters.Title);
                created.Description = parameters.Description;
                created.Owner = web.EnsureUser(Context.UserLogin);
            });
            return new Group(Context, () => created);
        }
    }
}

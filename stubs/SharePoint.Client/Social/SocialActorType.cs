// Stand-in for Microsoft.SharePoint.Client.Social (CSOM): the social features of the in-memory SharePoint; what an actor
// (something one follows) is.
namespace Microsoft.SharePoint.Client.Social
{
    public enum SocialActorType
    {
        User,
        Group,
        Document,
        Site,
        ListItem
    }
}

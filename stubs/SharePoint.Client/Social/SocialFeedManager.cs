// Stand-in for Microsoft.SharePoint.Client.Social (CSOM): the social features of the in-memory SharePoint; posts to the feed,
// which the in-memory farm does not keep.
namespace Microsoft.SharePoint.Client.Social
{
    public class SocialFeedManager : ClientObject
    {
        public SocialFeedManager(ClientRuntimeContext context) : base(context)
        {
        }

        public void CreatePost(string targetId, SocialPostCreationData creationData)
        {
        }
    }
}

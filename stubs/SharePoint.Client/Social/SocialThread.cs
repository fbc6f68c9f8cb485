// Stand-in for Microsoft.SharePoint.Client.Social (CSOM): the social features of the in-memory SharePoint; a thread of a
// feed, started by its root post.
namespace Microsoft.SharePoint.Client.Social
{
    public class SocialThread
    {
        public SocialPost RootPost { get; set; }
    }
}

// Stand-in for Microsoft.SharePoint.Client.Social (CSOM): the social features of the in-memory SharePoint; a feed read back.
namespace Microsoft.SharePoint.Client.Social
{
    public class SocialFeed
    {
        public SocialThread[] Threads { get; set; }
    }
}

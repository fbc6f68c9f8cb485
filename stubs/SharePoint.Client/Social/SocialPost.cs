// Stand-in for Microsoft.SharePoint.Client.Social (CSOM): the social features of the in-memory SharePoint; a post as kept.
namespace Microsoft.SharePoint.Client.Social
{
    public class SocialPost
    {
        public string Text { get; set; }
        public SocialAttachment Attachment { get; set; }
    }
}

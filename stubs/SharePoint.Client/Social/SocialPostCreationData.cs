// Stand-in for Microsoft.SharePoint.Client.Social (CSOM): the social features of the in-memory SharePoint; the text of a post, the
// items its {n} placeholders stand for, and an attachment.
namespace Microsoft.SharePoint.Client.Social
{
    public class SocialPostCreationData
    {
        public string ContentText { get; set; }
        public SocialDataItem[] ContentItems { get; set; }
        public SocialAttachment Attachment { get; set; }
    }
}

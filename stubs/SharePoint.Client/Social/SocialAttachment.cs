// Stand-in for Microsoft.SharePoint.Client.Social (CSOM): the social features of the in-memory SharePoint; a post's attachment.
namespace Microsoft.SharePoint.Client.Social
{
    public class SocialAttachment
    {
        public SocialAttachmentKind AttachmentKind { get; set; }
        public string Name { get; set; }
        public string Uri { get; set; }
        public int Length { get; set; }
    }
}

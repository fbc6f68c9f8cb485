// Stand-in for Microsoft.SharePoint.Client.Social (CSOM): the social features of the in-memory SharePoint; the kind of an attachment.
namespace Microsoft.SharePoint.Client.Social
{
    public enum SocialAttachmentKind
    {
        Image
    }
}

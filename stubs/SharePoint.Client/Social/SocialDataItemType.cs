// Stand-in for Microsoft.SharePoint.Client.Social (CSOM): the social features of the in-memory SharePoint; the kind of a post's item.
namespace Microsoft.SharePoint.Client.Social
{
    public enum SocialDataItemType
    {
        Tag
    }
}

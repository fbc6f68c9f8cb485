// Stand-in for Microsoft.SharePoint.Client.Social (CSOM): the social features of the in-memory SharePoint; an item of a post's text.
namespace Microsoft.SharePoint.Client.Social
{
    public class SocialDataItem
    {
        public string Text { get; set; }
        public SocialDataItemType ItemType { get; set; }
    }
}

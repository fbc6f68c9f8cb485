// Stand-in for Microsoft.SharePoint.Client (CSOM): what a new SharePoint group of an in-memory web is made with.
namespace Microsoft.SharePoint.Client
{
    public class GroupCreationInformation
    {
        public string Title { get; set; }
        public string Description { get; set; }
    }
}

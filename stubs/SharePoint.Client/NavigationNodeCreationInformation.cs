// Stand-in for Microsoft.SharePoint.Client (CSOM): what a new navigation link is made from.
namespace Microsoft.SharePoint.Client
{
    public class NavigationNodeCreationInformation
    {
        public string Title { get; set; }
        public string Url { get; set; }
        public bool IsExternal { get; set; }
        public bool AsLastNode { get; set; }
    }
}

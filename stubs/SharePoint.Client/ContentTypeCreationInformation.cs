// Stand-in for Microsoft.SharePoint.Client (CSOM): what a new content type is made from.
namespace Microsoft.SharePoint.Client
{
    public class ContentTypeCreationInformation
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Group { get; set; }
        public ContentType ParentContentType { get; set; }
    }
}

// Stand-in for Microsoft.SharePoint.Client (CSOM): the value of a hyperlink field.
namespace Microsoft.SharePoint.Client
{
    public class FieldUrlValue
    {
        public string Url { get; set; }
        public string Description { get; set; }
    }
}

// Stand-in for Microsoft.SharePoint.Client (CSOM): the field a new field link names.
namespace Microsoft.SharePoint.Client
{
    public class FieldLinkCreationInformation
    {
        public Field Field { get; set; }
    }
}

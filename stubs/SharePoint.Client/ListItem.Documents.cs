// Stand-in for Microsoft.SharePoint.Client (CSOM): the attachments of an in-memory list item.
namespace Microsoft.SharePoint.Client
{
    public partial class ListItem
    {
        public AttachmentCollection AttachmentFiles
        {
            get { return new AttachmentCollection(Context, this); }
        }
    }
}

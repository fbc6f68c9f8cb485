// Stand-in for Microsoft.SharePoint.Client (CSOM): what a new attachment is made from.
using System.IO;

namespace Microsoft.SharePoint.Client
{
    public class AttachmentCreationInformation
    {
        public string FileName { get; set; }
        public Stream ContentStream { get; set; }
    }
}

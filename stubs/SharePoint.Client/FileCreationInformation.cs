// Stand-in for Microsoft.SharePoint.Client (CSOM): what a new file is made from.
using System.IO;

namespace Microsoft.SharePoint.Client
{
    public class FileCreationInformation
    {
        public string Url { get; set; }
        public bool Overwrite { get; set; }
        public byte[] Content { get; set; }
        public Stream ContentStream { get; set; }
    }
}

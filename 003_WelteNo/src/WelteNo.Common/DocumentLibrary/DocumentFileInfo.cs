using Microsoft.SharePoint.Client;

namespace WelteNo.Common.DocumentLibrary
{
    /// <summary>
    /// A document about to be copied: its file, name, version (as _UIVersion: major * 512 + minor) and size.
    /// </summary>
    public class DocumentFileInfo
    {
        public File File { get; set; }

        public string Name { get; set; }

        public int Version { get; set; }

        public long FileSize { get; set; }
    }
}

using Microsoft.SharePoint.Client;

namespace WelteNo.Common.Lists
{
    /// <summary>
    /// The content type copies get on the target: the one given, else the source item's own (by name).
    /// </summary>
    internal class CopyMetadataResolver
    {
        public CopyMetadataResolver(ContentType targetContentType)
        {
            TargetContentType = targetContentType;
        }

        /// <summary>
        /// The site content type copies get; null: each copy keeps its source item's content type.
        /// </summary>
        public ContentType TargetContentType { get; private set; }
    }
}

using Microsoft.SharePoint.Client;

namespace WelteNo.Common.DocumentLibrary
{
    using SharePoint = global::WelteNo.SharePoint;

    /// <summary>
    /// Checks a list item before it is copied or moved as a document.
    /// </summary>
    public static class DocumentValidator
    {
        /// <summary>
        /// The item is not a document (a folder, or an item of a list).
        /// </summary>
        public const int NotADocument = 1;

        /// <summary>
        /// Only a document of a library (a file, not a folder) can be copied as a document.
        /// </summary>
        public static DocumentValidationResult Validate(SharePoint source, ListItem item, SharePoint target)
        {
            var list = item.ParentList;
            source.NewQuery().ExecuteQuery(() => source.cnt.Load(list), "Could not load the document's list.");
            if (list.BaseType != BaseType.DocumentLibrary || item.FileSystemObjectType != FileSystemObjectType.File)
            {
                return new DocumentValidationResult
                {
                    ErrorCode = NotADocument,
                    ErrorMessage = string.Format("The item '{0}' is not a document of a library.", item["FileRef"]),
                };
            }
            return new DocumentValidationResult { IsOK = true };
        }
    }
}

using System;
using FenmeBex.Activities.Common;
using Microsoft.SharePoint.Client;

namespace WelteNo.Common.DocumentLibrary
{
    using SharePoint = global::WelteNo.SharePoint;

    /// <summary>
    /// Rules of copying a folder tree into folders of a given content type.
    /// </summary>
    public static class MoveHelper
    {
        public const string DocumentSetTypeName = "Document Set";

        private const string FolderContentTypeId = "0x0120";
        private const string DocumentSetContentTypeId = "0x0120D520";

        /// <summary>
        /// A content type given by its id must be a folder type (0x0120...): only folders can hold a library's
        /// documents.
        /// </summary>
        public static void ValidateLibraryFlag(string contentTypeNameOrId)
        {
            if (string.IsNullOrWhiteSpace(contentTypeNameOrId)) return;
            var value = contentTypeNameOrId.Trim();
            if (value.StartsWith("0x", StringComparison.OrdinalIgnoreCase) && !value.StartsWith(FolderContentTypeId, StringComparison.OrdinalIgnoreCase))
                throw new ParameterException(string.Format("The content type '{0}' is not a folder content type.", value));
        }

        /// <summary>
        /// The site's content type with this name or id; null where none is asked for (or, unless throwIfMissing, where
        /// the site has none).
        /// </summary>
        public static ContentType GetContentType(SharePoint site, string contentTypeNameOrId, bool throwIfMissing)
        {
            if (string.IsNullOrWhiteSpace(contentTypeNameOrId)) return null;
            try
            {
                return site.GetContentTypeByNameOrId(contentTypeNameOrId.Trim());
            }
            catch (HweItemNotFoundException) when (!throwIfMissing)
            {
                return null;
            }
        }

        /// <summary>
        /// A document set holds no folders: a source folder that is a document set, or lies in another folder,
        /// cannot become one.
        /// </summary>
        public static void ValidateNotDocumentsetOrSubFolder(ListItem folderItem)
        {
            var list = folderItem.ParentList;
            var rootFolder = list.RootFolder;
            new RetryableClientQuery(folderItem.Context).ExecuteQuery(() => folderItem.Context.Load(rootFolder));
            var contentTypeId = Convert.ToString(folderItem["ContentTypeId"]);
            if (contentTypeId.StartsWith(DocumentSetContentTypeId, StringComparison.OrdinalIgnoreCase))
                throw new HweException(string.Format("The folder '{0}' is a document set.", folderItem["FileRef"]));
            if (!string.Equals((string)folderItem["FileDirRef"], rootFolder.ServerRelativeUrl, StringComparison.OrdinalIgnoreCase))
                throw new HweException(string.Format("The folder '{0}' is a sub folder: a document set cannot hold it.", folderItem["FileRef"]));
        }
    }
}

using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client;
using WelteNo.Common.DocumentLibrary;
using WelteNo.Common.Lists.CreateItem;

namespace WelteNo.Common.Lists
{
    using SharePoint = global::WelteNo.SharePoint;

    /// <summary>
    /// Copying single items found by a folder query (FolderCAML) to the same place below a target folder.
    /// </summary>
    internal partial class CopyListItemService
    {
        private readonly CopyMetadataResolver metadataResolver = new CopyMetadataResolver(null);

        /// <summary>
        /// A service for items of any folder of the source site (CopyItem is told where the items' paths start; its
        /// one caller gives no sourceFolderUrl), copying below a target folder given by its server-relative URL, as items
        /// of the target content type (null: each keeps its own).
        /// </summary>
        public CopyListItemService(SharePoint sourceSite, SharePoint targetSite, string sourceFolderUrl, string targetFolderServerRelativeUrl, ContentType targetContentType)
        {
            if (string.IsNullOrWhiteSpace(targetFolderServerRelativeUrl))
                throw new ArgumentException("The target folder url cannot be null or empty.", nameof(targetFolderServerRelativeUrl));

            this.sourceSite = sourceSite ?? throw new ArgumentNullException(nameof(sourceSite));
            this.targetSite = targetSite ?? throw new ArgumentNullException(nameof(targetSite));

            createItem = new CreateItemFromExisting(sourceSite, targetSite);
            parentFolderService = new SharePointFolderCreationService(targetSite);

            (targetList, targetRootFolder) = GetListAndFolderFromUrl(targetSite, targetSite.MakeAbsoluteUrlFromServerRelativeUrl(targetFolderServerRelativeUrl));

            metadataResolver = new CopyMetadataResolver(targetContentType);
        }

        public CopyMetadataResolver MetadataResolver
        {
            get { return metadataResolver; }
        }

        /// <summary>
        /// The query of the source folder's folders; its ToString is the folder it read.
        /// </summary>
        public CamlFolderQuery FolderCAML { get; } = new CamlFolderQuery();

        /// <summary>
        /// Copies (or moves) one loaded item found below sourceRootFolderUrl to the same path below the target folder
        /// (or into targetParentFolderUrl), named newItemName (null: its own name), as an item of contentTypeName
        /// (null: the resolver's target content type, else its own). A document of the same name is replaced only
        /// with OverwriteMode.Overwrite. With SkipDocumentWithErrors an item that fails is logged and skipped.
        /// </summary>
        public async Task CopyItem(ListItem sourceItem, string sourceRootFolderUrl, MoveRecurseMode recurseMode, OverwriteMode overwriteMode, CopyMode copyMode,
            string newItemName, string targetParentFolderUrl, string contentTypeName, CopyItemErrorMode errorMode)
        {
            var itemFileRef = (string)sourceItem["FileRef"];
            try
            {
                var relativeUrl = itemFileRef.Substring(sourceRootFolderUrl.TrimEnd('/').Length).Trim('/');
                var targetItemUrl = targetRootFolder.ServerRelativeUrl.TrimEnd('/') + "/" + relativeUrl;
                var parentFolder = parentFolderService.GetOrCreateParentFolder(targetParentFolderUrl ?? targetItemUrl.Substring(0, targetItemUrl.LastIndexOf('/')));

                createItem.Overwrite = overwriteMode == OverwriteMode.Overwrite;
                var newItem = await createItem.CreateAsync(sourceItem, parentFolder, newItemName, GetTargetContentTypeId(sourceItem, contentTypeName)).ConfigureAwait(false);

                if (copyMode == CopyMode.Move)
                    sourceSite.RemoveListItem(sourceItem);

                OnWriteToLog($"'{itemFileRef}' has been {(copyMode == CopyMode.Move ? "moved" : "copied")} to '{newItem["FileRef"]}'.");
            }
            catch (Exception ex) when (errorMode == CopyItemErrorMode.SkipDocumentWithErrors)
            {
                OnWriteToServerLog($"Could not copy item '{itemFileRef}', {ex}");
                OnWriteToLog($"Could not copy '{itemFileRef}', {ex.Message}");
            }
        }

        /// <summary>
        /// The target list's content type of the given name (else the resolver's, else the source item's own),
        /// added to the list from the site where the list lacks it.
        /// </summary>
        private string GetTargetContentTypeId(ListItem sourceItem, string contentTypeName)
        {
            var name = contentTypeName ?? MetadataResolver.TargetContentType?.Name;
            if (name == null)
            {
                var sourceContentTypes = sourceItem.ParentList.ContentTypes;
                sourceSite.NewQuery().ExecuteQuery(() => sourceSite.cnt.Load(sourceContentTypes));
                var sourceContentTypeId = ((ContentTypeId)sourceItem["ContentTypeId"]).ToString();
                name = sourceContentTypes.ToArray().First(c => c.StringId == sourceContentTypeId).Name;
            }

            var listContentType = targetList.ContentTypes.ToArray().FirstOrDefault(c => c.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                ?? AddContentTypeToTargetList(name);
            return listContentType.StringId;
        }
    }
}

/*
 * Copies a single list item from a folder on one SharePoint site into a folder on another site, or
 * on the same one, keeping its path relative to the source folder. The constructor resolves both
 * lists and folders and loads their fields and content types, which every later copy relies on.
 * CopyAsync matches the item's content type by name, adding it to the target list from the target
 * web when it is missing. It then creates the new item through CreateItemFromExisting and writes
 * the converted field values in one batch. SetAcceptableContentTypes can limit which items
 * HasAcceptableContentType accepts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using HarePoint.SharePoint.Activities.DTO;
using WelteNo.Common.Lists.CreateItem;
using Microsoft.SharePoint.Client;

namespace WelteNo.Common.Lists
{
    using SharePoint = global::WelteNo.SharePoint;

    internal partial class CopyListItemService : ICanWriteToLog, ICopyListItemService
    {
        private readonly CopyItemPropertiesService copyItemPropertiesService;
        private readonly CreateItemFromExisting createItem;
        private readonly SharePointFolderCreationService parentFolderService;
        private readonly List sourceList;
        private readonly Folder sourceRootFolder;
        private readonly SharePoint sourceSite;
        private readonly List targetList;
        private readonly Folder targetRootFolder;
        private readonly SharePoint targetSite;

        /// <summary>
        /// Holds list-level content type IDs of the source list; an empty set means every item is
        /// acceptable.
        /// </summary>
        private readonly HashSet<string> acceptableContentTypeIds = new HashSet<string>();

        public CopyListItemService(SharePoint sourceSite, string sourceFolderUrl, SharePoint targetSite,
            string targetFolderUrl)
        {
            if (string.IsNullOrWhiteSpace(sourceFolderUrl))
                throw new ArgumentException("The source folder url cannot be null or empty.", "sourceFolderUrl");

            if (string.IsNullOrWhiteSpace(targetFolderUrl))
                throw new ArgumentException("The target folder url cannot be null or empty.", "targetFolderUrl");

            this.sourceSite = sourceSite ?? throw new ArgumentNullException("sourceSite");
            this.targetSite = targetSite ?? throw new ArgumentNullException("targetSite");

            createItem = new CreateItemFromExisting(sourceSite, targetSite);
            parentFolderService = new SharePointFolderCreationService(targetSite);

            (sourceList, sourceRootFolder) = GetListAndFolderFromUrl(sourceSite, sourceFolderUrl);
            (targetList, targetRootFolder) = GetListAndFolderFromUrl(targetSite, targetFolderUrl);

            // Created only after targetList is resolved, because this service is built around the
            // target list.
            copyItemPropertiesService = new CopyItemPropertiesService(targetSite, targetList);
            // Re-raises the property service's log messages through this class's own events, so
            // callers subscribe in one place.
            copyItemPropertiesService.WriteToLog +=
                (e, a) => { OnWriteToLog(a.Message); };

            copyItemPropertiesService.WriteToServerLog +=
                (e, a) => { OnWriteToServerLog(a.Message); };
        }

        public void ThrowIfCopyFolderToItself()
        {
            // Both paths end in exactly one '/', so the prefix test matches whole path segments.
            // Source '/s/Docs/A' becomes '/s/Docs/A/', which is a prefix of '/s/Docs/A/B/'
            // (throws) but not of '/s/Docs/AB/' (allowed).
            var sourceFolderUrl = sourceRootFolder.ServerRelativeUrl.TrimEnd('/') + "/";
            var targetFolderUrl = targetRootFolder.ServerRelativeUrl.TrimEnd('/') + "/";

            // A copy can only land inside its own source when it stays in the same web and list.
            // The prefix test also catches copying a folder into one of its own subfolders.
            if (sourceSite.web.Id == targetSite.web.Id && sourceList.Id == targetList.Id &&
                targetFolderUrl.StartsWith(sourceFolderUrl))
            {
                throw new HweException("Could not copy folder '" + sourceFolderUrl + "' to itself '" +
                                       targetFolderUrl + "'.");
            }
        }

        public event EventHandler<WriteToLogEventArgs> WriteToLog;
        public event EventHandler<WriteToLogEventArgs> WriteToServerLog;

        /// <summary>
        ///     The source list.
        /// </summary>
        public List SourceList
        {
            get { return sourceList; }
        }

        /// <summary>
        ///     The source folder from which items should be copied to the target list.
        /// </summary>
        public Folder SourceRootFolder
        {
            get { return sourceRootFolder; }
        }

        /// <summary>
        ///     The target list.
        /// </summary>
        public List TargetList
        {
            get { return targetList; }
        }

        /// <summary>
        ///     The target folder to which items should be copied.
        /// </summary>
        public Folder TargetRootFolder
        {
            get { return targetRootFolder; }
        }

        /// <summary>
        ///     Indicates whether an existing item must be overwritten.
        /// </summary>
        public bool Overwrite
        {
            get { return createItem.Overwrite; }
            set { createItem.Overwrite = value; }
        }

        public bool IgnoreColumnsWithErrors
        {
            get { return copyItemPropertiesService.IgnoreColumnsWithErrors; }
            set { copyItemPropertiesService.IgnoreColumnsWithErrors = value; }
        }

        public async Task<ListItem> CopyAsyncInternal(ListItem listItem,
            string newItemName)
        {
            // One round trip loads the item and its text field values. ConditionalScope makes the
            // server load File only when the item is a file.
            await sourceSite.NewQuery().ExecuteQueryAsync(() =>
            {
                sourceSite.cnt.Load(listItem);
                sourceSite.cnt.Load(listItem.FieldValuesAsText);
                using (new ConditionalScope(sourceSite.cnt, () => listItem.FileSystemObjectType == FileSystemObjectType.File).StartScope())
                {
                    sourceSite.cnt.Load(listItem.File);
                }
            });

            var itemFileRef = (string)listItem["FileRef"];

            // Strips the source root prefix and appends the rest to the target root. With source
            // root '/s/Docs/A', FileRef '/s/Docs/A/Sub/f.txt' and target root '/t/Lib', this gives
            // '/Sub/f.txt' and then '/t/Lib/Sub/f.txt'. It requires FileRef to start with the
            // source root path.
            var targetItemFolderServerRelativeUrl = itemFileRef.Substring(sourceRootFolder.ServerRelativeUrl.Length).TrimEnd('/');
            var targetItemServerRelativeUrl = targetRootFolder.ServerRelativeUrl.TrimEnd('/') + "/" + targetItemFolderServerRelativeUrl.TrimStart('/');

            // Everything before the last '/' is the parent: '/t/Lib/Sub' in the example above.
            // That parent is then resolved on the target site by the folder service.
            var parentFolderUrl = targetItemServerRelativeUrl.Substring(0, targetItemServerRelativeUrl.LastIndexOf('/'));

            var parentFolder = parentFolderService.GetOrCreateParentFolder(parentFolderUrl);

            // The two lists carry their own content type IDs, so the match goes through the name.
            // First throws if the item's ID is not among the loaded source list content types.
            var sourceContentTypeId = ((ContentTypeId)listItem["ContentTypeId"]).ToString();
            var sourceContentTypeName = sourceList.ContentTypes.ToArray().First(c => c.Id.ToString() == sourceContentTypeId).Name;

            // A target list content type with exactly the same name is reused; otherwise one is
            // added to the target list. newItemName is null when called through
            // CopyAsync(ListItem).
            var targetContentType = (targetList.ContentTypes.ToArray().FirstOrDefault(c => c.Name == sourceContentTypeName) ??
                                 AddContentTypeToTargetList(sourceContentTypeName)).Id;

            var targetContentTypeId = targetContentType.ToString();

            var newItem = await createItem.CreateAsync(listItem, parentFolder, newItemName, targetContentTypeId);

            var map = copyItemPropertiesService.ConvertAllSourceFieldsToTargetList(sourceList, listItem);

            // Removed so that the copied values cannot replace the name the new item was given at
            // creation.
            if (map.ContainsKey("FileLeafRef"))
            {
                map.Remove("FileLeafRef");
            }

            // The field assignments, the update and the reloads go out in one batch; the text
            // describes a failed update.
            await targetSite.NewQuery().ExecuteQueryAsync(() =>
            {
                foreach (var kvp in map)
                {
                    newItem[kvp.Key] = kvp.Value;
                }

                ListItemExtension.SystemUpdateIfAvailable(newItem);

                targetSite.cnt.Load(newItem);
                // FileRef and FileLeafRef are loaded explicitly so that callers can read the new
                // item's path and name.
                targetSite.cnt.Load(newItem, i => i["FileRef"], i => i["FileLeafRef"]);

            }, $"Could not update list item '{targetItemServerRelativeUrl}'.");

            return newItem;
        }

        public bool HasAcceptableContentType(ListItem listItem)
        {
            if (acceptableContentTypeIds.Count == 0)
                return true;

            // The item's ID is compared as a string with the list-level IDs stored by
            // SetAcceptableContentTypes.
            var stringId = ((ContentTypeId)listItem["ContentTypeId"]).ToString();

            return acceptableContentTypeIds.Contains(stringId);
        }

        public void SetAcceptableContentTypes(IEnumerable<string> contentTypeNames)
        {
            if (contentTypeNames == null) throw new ArgumentNullException("contentTypeNames");

            // An empty sequence returns before Clear, so any earlier filter stays in force.
            if (!contentTypeNames.Any())
                return;

            var sourceWebContentTypes = sourceSite.web.AvailableContentTypes;
            sourceSite.NewQuery().ExecuteQuery(() => { sourceSite.cnt.Load(sourceWebContentTypes); });

            var sourceListContentTypes = this.sourceList.ContentTypes;

            acceptableContentTypeIds.Clear();
            // Blank entries are skipped, the rest are trimmed, and duplicates that differ only in
            // case are collapsed before lookup.
            foreach (var name in contentTypeNames
                .Where(s => !string.IsNullOrWhiteSpace(s))
                .Select(s => s.Trim())
                .Distinct(StringComparer.OrdinalIgnoreCase))
            {
                // Each entry may be a web content type name, matched without regard to case, or
                // its exact string ID; an unknown entry throws.
                var webContentType = sourceWebContentTypes.ToArray().FirstOrDefault(
                    c => c.Name.Equals(name, StringComparison.CurrentCultureIgnoreCase) || c.StringId == name);

                if (webContentType == null)
                    throw new HweException("The source site doesn't contain content type '" + name + "'.");

                var contentTypeName = webContentType.Name;

                // The web type's name is then looked up in the source list, and the ID of that
                // list copy is stored. Items carry the list-level ID, which is what
                // HasAcceptableContentType compares.
                var listContentType = sourceListContentTypes.ToArray().FirstOrDefault(
                    c => c.Name.Equals(contentTypeName, StringComparison.OrdinalIgnoreCase));

                if (listContentType == null)
                    throw new HweException("The source list doesn't have content type '" + contentTypeName + "'.");

                var stringId = listContentType.StringId;
                if (!acceptableContentTypeIds.Contains(stringId))
                    acceptableContentTypeIds.Add(stringId);
            }
        }

        protected (List, Folder) GetListAndFolderFromUrl(SharePoint site, string folderUrl)
        {
            var folder = site.GetFolderByAbsoluteUrl(folderUrl, f => f.Name, f => f.UniqueId, f => f.ServerRelativeUrl, f => f.ListItemAllFields);
            // A folder with no list item, such as a list root folder, is resolved through
            // GetListByUrl; otherwise the item's parent list is used.
            var list = folder.ListItemAllFields.ServerObjectIsNull.Value ? site.GetListByUrl(folderUrl) : folder.ListItemAllFields.ParentList;

            // Loads the list, its fields and the root folder path for later copies.
            site.NewQuery().ExecuteQuery(() =>
            {
                site.cnt.Load(list);
                site.cnt.Load(list.Fields);
                site.cnt.Load(list.RootFolder, f => f.ServerRelativeUrl, f => f.UniqueId, f => f.Name);
            });

            // Content types are loaded in a second query once the list itself is loaded.
            // CopyAsyncInternal and SetAcceptableContentTypes read them without reloading.
            site.NewQuery().ExecuteQuery(() =>
            {
                site.cnt.Load(list.ContentTypes);
            });

            return (list, folder);
        }

        protected void OnWriteToLog(string message)
        {
            WriteToLog?.Invoke(this, new WriteToLogEventArgs(message));
        }

        protected void OnWriteToServerLog(string message)
        {
            WriteToServerLog?.Invoke(this, new WriteToLogEventArgs(message));
        }

        private ContentType AddContentTypeToTargetList(string sourceContentTypeName)
        {
            // The target web's available content types are fetched only once and then reused on
            // later calls.
            if (!targetSite.web.IsObjectPropertyInstantiated("AvailableContentTypes"))
            {
                targetSite.NewQuery().ExecuteQuery(() =>
                {
                    targetSite.cnt.Load(targetSite.web.AvailableContentTypes);
                });
            }

            var availableContentTypes = targetSite.web.AvailableContentTypes;

            // Matches by name, ignoring case; a target web without that content type throws
            // HweItemNotFoundException.
            var siteContentType = availableContentTypes.ToArray().FirstOrDefault(
                ct => ct.Name.Equals(sourceContentTypeName, StringComparison.CurrentCultureIgnoreCase)) ??
                throw new HweItemNotFoundException("Target site doesn't have content type '" + sourceContentTypeName +
                                                ".");

            ContentType targetListContentType = null;
            targetSite.NewQuery().ExecuteQuery(() =>
            {
                // Content types are switched on for the list in the same batch that adds the new
                // list content type.
                if (!TargetList.ContentTypesEnabled)
                {
                    TargetList.ContentTypesEnabled = true;
                }

                // The list content type is derived from the web content type and copies its name,
                // description and group.
                var contentType =
                    new ContentTypeCreationInformation
                    {
                        Name = siteContentType.Name,
                        Description = siteContentType.Description,
                        Group = siteContentType.Group,
                        ParentContentType = siteContentType
                    };

                targetListContentType = TargetList.ContentTypes.Add(contentType);
                targetSite.cnt.Load(targetListContentType);
            }, $"Could not add content type '{sourceContentTypeName}' to the target " +
                $"list {TargetList.Title}.");

            //Get all ContentTypes in target list
            targetSite.NewQuery().ExecuteQuery(() =>
            {
                // Reloading the list's content types lets later items of the same source content
                // type find it by name instead of adding it again.
                targetSite.cnt.Load(targetList.ContentTypes);
            });

            OnWriteToLog("Content type '" + sourceContentTypeName + "' has been added to the target list '" +
                            TargetList.Title + "'.");
            return targetListContentType ?? throw new InvalidOperationException();
        }

        public async Task<ListItem> CopyAsync(ListItem listItem, string newItemName)
        {
            // A blank explicit name is rejected; the overload without a name passes null instead.
            if (string.IsNullOrWhiteSpace(newItemName))
                throw new ArgumentException("The new name for the list item cannot be null or empty.", "newItemName");

            return await CopyAsyncInternal(listItem, newItemName);
        }

        public async Task<ListItem> CopyAsync(ListItem listItem)
        {
            return await CopyAsyncInternal(listItem, null);
        }
    }
}

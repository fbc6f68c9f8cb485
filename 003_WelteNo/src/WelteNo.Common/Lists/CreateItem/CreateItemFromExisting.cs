using System;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using Microsoft.SharePoint.Client;

namespace WelteNo.Common.Lists.CreateItem
{
    /// <summary>
    /// Makes, in a folder of the target site, the counterpart of a source item: the same document (its content), a
    /// folder of the same name, or a new list item; its values are copied by the caller.
    /// </summary>
    internal class CreateItemFromExisting
    {
        private readonly WelteNo.SharePoint sourceSite;
        private readonly WelteNo.SharePoint targetSite;

        public CreateItemFromExisting(WelteNo.SharePoint sourceSite, WelteNo.SharePoint targetSite)
        {
            this.sourceSite = sourceSite ?? throw new ArgumentNullException(nameof(sourceSite));
            this.targetSite = targetSite ?? throw new ArgumentNullException(nameof(targetSite));
        }

        /// <summary>
        /// Whether a document replaces one of the same name in the target folder (else the copy fails on it).
        /// </summary>
        public bool Overwrite { get; set; }

        /// <summary>
        /// The counterpart of a loaded source item in the parent folder, named newItemName (null: the source's name),
        /// of the given content type.
        /// </summary>
        public async Task<ListItem> CreateAsync(ListItem sourceItem, Folder parentFolder, string newItemName, string contentTypeId)
        {
            var name = newItemName ?? (string)sourceItem["FileLeafRef"];
            ListItem newItem;
            if (sourceItem.FileSystemObjectType == FileSystemObjectType.Folder)
            {
                Folder folder = null;
                await targetSite.NewQuery().ExecuteQueryAsync(() => folder = parentFolder.Folders.Add(name),
                    $"Could not create folder '{name}'.").ConfigureAwait(false);
                newItem = folder.ListItemAllFields;
            }
            else if (!sourceItem.File.ServerObjectIsNull.GetValueOrDefault(true))
            {
                var targetUrl = parentFolder.ServerRelativeUrl.TrimEnd('/') + "/" + name;
                using (var content = await sourceSite.DownloadFileAsync(sourceItem.File).ConfigureAwait(false))
                {
                    try
                    {
                        File file = null;
                        await targetSite.NewQuery().ExecuteQueryAsync(() =>
                        {
                            file = parentFolder.Files.Add(new FileCreationInformation { Url = name, ContentStream = content.ToDownloadStream(), Overwrite = Overwrite });
                        }).ConfigureAwait(false);
                        newItem = file.ListItemAllFields;
                    }
                    catch (ServerException exc) when (exc.ServerErrorCode == -2130575257)
                    {
                        throw new HweException("File already exists at " + targetUrl + ".");
                    }
                }
            }
            else
            {
                var list = targetSite.cnt.Web.GetList(parentFolder.ServerRelativeUrl);
                newItem = list.AddItem(new ListItemCreationInformation { FolderUrl = parentFolder.ServerRelativeUrl });
            }

            await targetSite.NewQuery().ExecuteQueryAsync(() =>
            {
                newItem["ContentTypeId"] = contentTypeId;
                newItem.Update();
                targetSite.cnt.Load(newItem);
            }, $"Could not create '{name}' in '{parentFolder.ServerRelativeUrl}'.").ConfigureAwait(false);
            return newItem;
        }
    }
}

/*
 * Copies or moves a folder and its content into a target folder, in stages that may stop on a time
 * limit and resume later from saved paging state. ActionBody connects the source and target sites
 * and creates the root folder on the target. It pages through the source items with CopyContent
 * and CopyItems. For a move it then recycles what remains through RemoveContent.
 * GetItemsQueryPageInfo and RemoveItemsQueryPageInfo are stored properties: a non-null value means
 * that phase is part done, and an early return keeps it saved for the next stage. Counter counts
 * the files copied in the current stage for the log.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using FenmeBex.Activities.DTO;
using WelteNo.Common;
using WelteNo.Common.DocumentLibrary;
using WelteNo.Common.Lists;

namespace WelteNo
{
    [WFAction(ID = "{3FE98113-2A74-4451-A6D7-BFEEAB9F8ABC}")]
    public class CopyMoveFolder : DirectActionWF<CopyMoveFolderInput, CopyMoveFolderOutput>, ISPWF
    {
        public string Url { get; set; }
        public string FolderUrl { get; set; }
        public OverwriteMode OverwriteMode { get; set; }
        public CopyMode CopyMode { get; set; }
        public RecurseMode RecurseMode { get; set; }
        public RootFolderCopyMode RootFolderCopyMode { get; set; }
        public CopyItemErrorMode OnErrorMode { get; set; }
        public string ContentTypeName { get; set; }
        [WFStoreProperty]
        public string TokenSharePoint { get; protected set; }
        [WFStoreProperty]
        public string TokenSPAutoLogon { get; protected set; }
        [WFStoreProperty]
        public string LoginPassSharePoint { get; protected set; }
        [WFStoreProperty]
        public string GetItemsQueryPageInfo { get; set; }
        [WFStoreProperty]
        public string RemoveItemsQueryPageInfo { get; set; }
        public string TargetTokenOrLoginPass { get; set; }
        public string SourceTokenOrLoginPass { get; set; }
        protected int Counter { get; set; }
        private bool IsCopyInProgress { get => GetItemsQueryPageInfo != null; }
        /// <summary>
        /// A stored remove marker means an earlier stage finished copying and began removing, so
        /// ActionBody skips straight to RemoveContent.
        /// </summary>
        private bool IsRemoveInProgress { get => RemoveItemsQueryPageInfo != null; }
        private bool IsMove { get => CopyMode == CopyMode.Move; }
        private bool HasContentTypeFilter { get => !string.IsNullOrWhiteSpace(ContentTypeName); }
        /// <summary>
        /// Page size for every CAML query in this class.
        /// </summary>
        protected readonly int rowLimit = StagedAction.RowLimit;

        public CopyMoveFolder(CopyMoveFolderInput input) : base(input)
        {
            Url = input.Url;
            FolderUrl = input.FolderUrl;
            CopyMode = input.CopyMode;
            OverwriteMode = input.OverwriteMode;
            RecurseMode = input.RecurseMode;
            RootFolderCopyMode = input.RootFolderCopyMode;
            OnErrorMode = input.OnErrorMode;
            ContentTypeName = input.ContentTypeName;
            SourceTokenOrLoginPass = input.SourceTokenOrLoginPass;
            TargetTokenOrLoginPass = input.TargetTokenOrLoginPass;
        }

        /// <summary>
        /// Both URLs must be non-blank and parse as absolute URIs; a parse failure is rethrown as
        /// ParameterException with the property named.
        /// </summary>
        public void ValidateArguments()
        {
            if (string.IsNullOrWhiteSpace(Url))
            {
                throw new ParameterEmptyException(nameof(Url));
            }

            try
            {
                new Uri(Url);
            }
            catch
            {
                throw new ParameterException("Url has wrong format.");
            }

            if (string.IsNullOrWhiteSpace(FolderUrl))
            {
                throw new ParameterEmptyException(nameof(FolderUrl));
            }

            try
            {
                new Uri(FolderUrl);
            }
            catch
            {
                throw new ParameterException("FolderUrl has wrong format.");
            }
        }

        protected override async Task<CopyMoveFolderOutput> ActionBody()
        {
            ValidateArguments();
            // Each site is connected by absolute URL with the workflow's auth and then given its
            // own side's credential: the target uses FolderUrl and the source uses Url.
            var targetSite = new SharePoint(this);
            targetSite.Connect(FolderUrl, AuthFromWF);

            targetSite.TokenOrLoginPass = TargetTokenOrLoginPass;

            var sourceSite = new SharePoint(this);
            sourceSite.Connect(Url, AuthFromWF);

            sourceSite.TokenOrLoginPass = SourceTokenOrLoginPass;

            // CreateRootFolderAsync repoints FolderUrl at the new subfolder, so it must run before
            // CopyContent, which copies into FolderUrl.
            if (!IsRemoveInProgress)
            {
                await CreateRootFolderAsync(sourceSite, targetSite);
            }
            if (!IsRemoveInProgress)
            {
                var contentCopied = await CopyContent(sourceSite, targetSite);

                if (!contentCopied)
                {
                    // more documents to copy
                    return new CopyMoveFolderOutput();
                }
            }

            // Removal happens only for a move, and only after every item has been copied.
            if (IsMove)
            {
                var contentRemoved = await RemoveContent(sourceSite);
                if (!contentRemoved)
                {
                    // more documents to remove
                    return new CopyMoveFolderOutput();
                }
            }

            return new CopyMoveFolderOutput();
        }

        /// <summary>
        /// Returns true when nothing remains to remove. With a content type filter or SomeLevels
        /// recursion it removes nothing and reports done. A source folder that has a list item is
        /// recycled in one call. When the source URL is a list root, its folders are recycled page
        /// by page until the stage time limit is reached.
        /// </summary>
        private async Task<bool> RemoveContent(SharePoint sourceSite)
        {
            
            if (HasContentTypeFilter)
            {
                return true;
            }

            if (RecurseMode == RecurseMode.SomeLevels)
            {
                return true;
            }

            var rootFolder = sourceSite.GetFolderByAbsoluteUrl(Url, f => f.ListItemAllFields);

            // A list's root folder has no list item, so ServerObjectIsNull is true there; any
            // other folder has one and is recycled whole.
            if (!rootFolder.ListItemAllFields.ServerObjectIsNull.Value)
            {
                await sourceSite.NewQuery().ExecuteQueryAsync(() =>
                {
                    rootFolder.ListItemAllFields.Recycle();
                });
                return true;
            }
            
            Microsoft.SharePoint.Client.List SourceList = sourceSite.GetListByUrl(Url);


            // The folder query covers the whole source list and starts from the stored remove
            // marker, which is null on the first remove stage.
            CamlGetAllItems camlGetItems = new CamlGetFoldersOnly(SourceList);
            camlGetItems.PageSize = rowLimit;
            camlGetItems.PageInfo = RemoveItemsQueryPageInfo;

            var sw = new Stopwatch();
            sw.Start();

            while (camlGetItems.HasMoreItems)
            {
                camlGetItems.DownloadNextPage();

                // Stored after each download, so a stage that stops keeps the position of the last
                // page fetched.
                RemoveItemsQueryPageInfo = camlGetItems.PageInfo;

                await sourceSite.NewQuery().ExecuteQueryAsync(() =>
                {
                    // delete items
                    foreach (var item in camlGetItems.Items.ToArray())
                    {
                        item.Recycle(); // method will stack method calls for batch execution
                    }
                });


                // The time check runs only after a whole page is processed, so a stage can exceed
                // StageTimeLimitInSec by one page of work.
                if (StagedAction.UseStages)
                {
                    if (sw.Elapsed.TotalSeconds > StagedAction.StageTimeLimitInSec)
                    {
                        break;
                    }
                }
            }

            var bFinished = !camlGetItems.HasMoreItems;

            if (bFinished)
            {
                GetItemsQueryPageInfo = null;
            }

            // Persists the page markers so that a later stage resumes where this one stopped.
            SaveStoreProperties();

            WriteToLog($"Remove stage {Stage} completed in {sw.Elapsed.TotalMinutes:0.0} min.");

            if (!bFinished)
                return false;

            return true;
        }

        /// <summary>
        /// Returns true once all source items are processed and false when the stage time limit
        /// stops it. RootFolderAndAllDocuments selects CamlGetItemsOnly; any other mode selects
        /// CamlGetAllItems. Either query is scoped to Url and resumes from GetItemsQueryPageInfo.
        /// The service copies into FolderUrl, which CreateRootFolderAsync has already pointed at
        /// the new root folder.
        /// </summary>
        private async Task<bool> CopyContent(SharePoint sourceSite, SharePoint targetSite)
        {
            var sw = new Stopwatch();
            sw.Start();

            Microsoft.SharePoint.Client.List SourceList = sourceSite.GetListByUrl(Url);

            var itemCopyService = new CopyListItemService(sourceSite, Url, targetSite, FolderUrl);
            
            // Overwrite is on only for OverwriteMode.Overwrite; every other mode leaves it false.
            itemCopyService.Overwrite = OverwriteMode == OverwriteMode.Overwrite;

            CamlGetAllItems camlGetItems = null;
            if (RootFolderCopyMode == RootFolderCopyMode.RootFolderAndAllDocuments)
            {
                camlGetItems = new CamlGetItemsOnly(SourceList);
            }
            else
            {
                camlGetItems = new CamlGetAllItems(SourceList);
            }

            camlGetItems.PageSize = rowLimit;
            camlGetItems.SetFolder(Url);
            camlGetItems.PageInfo = GetItemsQueryPageInfo;

            while (camlGetItems.HasMoreItems)
            {
                camlGetItems.DownloadNextPage();

                // Saved before the page is copied, so a stage that stops later resumes with the
                // next page.
                GetItemsQueryPageInfo = camlGetItems.PageInfo;
                await CopyItems(sourceSite, itemCopyService, camlGetItems.Items);


                if (StagedAction.UseStages)
                {
                    if (sw.Elapsed.TotalSeconds > StagedAction.StageTimeLimitInSec)
                    {
                        break;
                    }
                }
            }

            var bFinished = !camlGetItems.HasMoreItems;

            if (bFinished)
            {
                // A null marker tells later stages the copy phase is finished.
                GetItemsQueryPageInfo = null;
            }

            // Only the stored properties persist; Counter is not stored, so the log counts this
            // stage's files only.
            SaveStoreProperties();

            WriteToLog($"Copy stage {Stage} copied {Counter} documents in {sw.Elapsed.TotalMinutes:0.0} min.");

            if (!bFinished)
                return false;

            return true;
        }

        /// <summary>
        /// Ensures a folder with the source folder's name exists under FolderUrl, then repoints
        /// FolderUrl at it; e.g. Url ".../Docs/Reports" with FolderUrl ".../Archive/" gives
        /// ".../Archive/Reports". The existence check runs only without stages or when Stage is 1
        /// or less, but FolderUrl is repointed on every call.
        /// </summary>
        private async Task CreateRootFolderAsync(SharePoint sourceSite, SharePoint targetSite)
        {
            var sourceFolder = sourceSite.GetFolderByAbsoluteUrl(Url, f => f.ListItemAllFields, f => f.Name);

            var targetFolderUrl = FolderUrl.TrimEnd('/') + "/" + sourceFolder.Name;

            if (!StagedAction.UseStages || Stage <= 1)
            {
                try
                {
                    // Used purely as an existence test: HweItemNotFoundException leads to
                    // creation, and any other exception propagates.
                    targetSite.GetFolderByAbsoluteUrl(targetFolderUrl);
                }
                catch (HweItemNotFoundException)
                {
                    // A source with no list item, such as a library root, is recreated as a plain
                    // folder; any other folder item is copied through CopyListItemService.
                    if (sourceFolder.ListItemAllFields.ServerObjectIsNull.Value)
                    {

                        var parentOfTargetFolder = targetSite.GetFolderByAbsoluteUrl(FolderUrl);
                        await targetSite.NewQuery().ExecuteQueryAsync(() =>
                        {
                            parentOfTargetFolder.Folders.Add(parentOfTargetFolder.ServerRelativeUrl.TrimEnd('/') + "/" + sourceFolder.Name);
                        });
                    }
                    else
                    {
                        var copyListItemService = new CopyListItemService(sourceSite, Url, targetSite, FolderUrl);

                        copyListItemService.Overwrite = OverwriteMode == OverwriteMode.Overwrite;

                        await copyListItemService.CopyAsync(sourceFolder.ListItemAllFields);
                    }
                }
            }

            FolderUrl = targetFolderUrl;
        }

        /// <summary>
        /// Copies each item whose content type the service accepts and silently skips the rest. A
        /// failed copy is logged with the full exception to the server log and with just the
        /// message to the workflow log. It is then rethrown unless OnErrorMode is
        /// SkipDocumentWithErrors. Only successful file copies raise Counter and, for a move,
        /// remove the source item; folders are left for RemoveContent.
        /// </summary>
        private async Task CopyItems(SharePoint sourceSite, CopyListItemService itemCopyService, IEnumerable<Microsoft.SharePoint.Client.ListItem> items)
        {
            foreach (var itemToCopy in items.ToArray())
            {

                if (itemCopyService.HasAcceptableContentType(itemToCopy))
                {
                    try
                    {
                        await itemCopyService.CopyAsync(itemToCopy);
                    }
                    catch (Exception ex)
                    {
                        this.WriteToServerLog($"Could not copy item '{itemToCopy["FileRef"]}' to the target site, {ex.ToString()}");
                        WriteToLog($"Could not copy '{itemToCopy["FileRef"]}', {ex.Message}");

                        if (OnErrorMode != CopyItemErrorMode.SkipDocumentWithErrors)
                        {
                            throw;
                        }
                        continue;
                    }

                    // FSObjType is compared as a string, so folder rows neither count nor get
                    // removed here.
                    if ((string)itemToCopy["FSObjType"] == FSObjectType.File)
                    {
                        Counter++;

                        if (IsMove)
                        {
                            sourceSite.RemoveListItem(itemToCopy, false);
                        }
                    }
                }
            }
        }
    }
}

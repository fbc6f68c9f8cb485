/*
 * Copies files from an FTP folder into a SharePoint folder as a staged workflow action. It can
 * recurse into subfolders and can filter names by a file mask. ActionBody validates the inputs and
 * resolves the target site and its root folder. It then pages through FTP listings with
 * FtpRecursiveFolder, recreating each listed folder in SharePoint and adding each file through a
 * callback that downloads it. From the second stage on, paging resumes from the stored
 * RecursiveItemQueue, and the number of FTP files handled is written to the log.
 */
using FenmeBex.Activities.Common;
using WelteNo.Common;
using WelteNo.Common.DocumentLibrary;
using WelteNo.Common.Extensions;
using WelteNo.Common.Lists;
using WelteNo.Common.Network;
using Microsoft.SharePoint.Client;
using System;
using System.Threading.Tasks;

namespace WelteNo
{
    public class DownloadDocumentsFromFtpFolderInput : WFActionInput
    {
        public string FilesMask { get; set; }
        public string FtpFolder { get; set; }
        public string FolderUrlToUpload { get; set; }
        public int Recursive { get; set; }
        public int Overwrite { get; set; }
    }

    public class DownloadDocumentsFromFtpFolderOutput : WFActionOutput
    {
    }

    [WFAction(ID = "{40D98E47-7D6C-4A30-AA79-ADE61607423F}")]
    public class DownloadDocumentsFromFtpFolder : DirectActionWF<DownloadDocumentsFromFtpFolderInput, DownloadDocumentsFromFtpFolderOutput>
    {
        #region ActionProperties
        public string FilesMask { get; set; }
        public string FtpFolder { get; set; }
        public string FolderUrlToUpload { get; set; }
        public RecurseMode Recursive { get; set; }
        public OverwriteMode Overwrite { get; set; }
        /// <summary>
        /// True only when the integer input, cast to OverwriteMode, equals Overwrite; any other
        /// value, including one outside the enum, passes false to AddFile.
        /// </summary>
        protected bool IsOverwrite => Overwrite == OverwriteMode.Overwrite;
        protected bool IsRecursive => Recursive == RecurseMode.Yes;
        #endregion

        #region StoredProperties
        /// <summary>
        /// FtpOptions and LoginPassFTP are the values handed to FtpClientFactory.Create, and
        /// RecursiveItemQueue is read as paging state from the second stage on.
        /// </summary>
        [WFStoreProperty]
        public string TokenSharePoint { get; protected set; }
        [WFStoreProperty]
        public string TokenSPAutoLogon { get; protected set; }
        [WFStoreProperty]
        public string LoginPassSharePoint { get; protected set; }
        [WFStoreProperty]
        public string FtpOptions { get; protected set; }
        [WFStoreProperty]
        public string TokenFTP { get; protected set; }
        [WFStoreProperty]
        public string LoginPassFTP { get; protected set; }
        [WFStoreProperty]
        public string RecursiveItemQueue { get; protected set; }

        #endregion

        /// <summary>
        /// The integer Recursive and Overwrite inputs are cast to their enums without a range
        /// check.
        /// </summary>
        public DownloadDocumentsFromFtpFolder(DownloadDocumentsFromFtpFolderInput input) : base(input)
        {
            FilesMask = input.FilesMask;
            FtpFolder = input.FtpFolder;
            FolderUrlToUpload = input.FolderUrlToUpload;
            Recursive = (RecurseMode)input.Recursive;
            Overwrite = (OverwriteMode)input.Overwrite;
        }

        /// <summary>
        /// A blank FTP folder defaults to the root "/", while a blank target URL stops the action
        /// with ParameterEmptyException before any site or FTP connection is opened.
        /// </summary>
        protected void ValidateArguments()
        {
            if (string.IsNullOrWhiteSpace(FtpFolder))
                FtpFolder = "/";
            if (string.IsNullOrWhiteSpace(FolderUrlToUpload))
                throw new ParameterEmptyException(nameof(FolderUrlToUpload));
        }

        protected override async Task<DownloadDocumentsFromFtpFolderOutput> ActionBody()
        {
            ValidateArguments();
            // Only the root folder's ServerRelativeUrl is loaded, because that is all the upload
            // helpers use to build target paths.
            var targetSite = SharePoint.Create(FolderUrlToUpload, null);
            var target = new TargetSiteInfo
            {
                targetSite = targetSite,
                parentFolderService = new SharePointFolderCreationService(targetSite),
                rootFolder = targetSite.GetFolderByAbsoluteUrl(FolderUrlToUpload, f => f.ServerRelativeUrl)
            };
            // Counts FTP files only; folder entries add nothing to this total.
            var filesCounter = 0;
            // The using block disposes the client after the last page, or when an upload throws
            // partway through.
            using (IFtpClient ftpClient = FtpClientFactory.Create(FtpOptions, LoginPassFTP, FtpFolder))
            {
                var folderWorker = CreateFolderWorker(ftpClient);
                // DownloadNextPage must run before Items is read, and HasMoreItems decides when
                // the walk ends.
                while (folderWorker.HasMoreItems)
                {
                    folderWorker.DownloadNextPage();
                    foreach (var item in folderWorker.Items)
                    {
                        UploadFtpItem(ftpClient, item, target);
                        filesCounter += IncrementFileCounter(item);
                    }
                }
            }
            WriteToLog(string.Format("{0} file(s) have been downloaded from '{1}' to '{2}'.", filesCounter, FtpFolder, FolderUrlToUpload));
            return new DownloadDocumentsFromFtpFolderOutput { Succeded = true };
        }

        /// <summary>
        /// The walker uses StagedAction.RowLimit as its page size and the previous stage's queue as
        /// its starting point; FileMask is replaced only when FilesMask is non-blank, otherwise the
        /// walker's own default stays.
        /// </summary>
        private FtpRecursiveFolder CreateFolderWorker(IFtpClient client)
        {
            var result = new FtpRecursiveFolder(client,
                                IsRecursive,
                                StagedAction.RowLimit,
                                GetPreviousPageInfo());

            if (!string.IsNullOrWhiteSpace(FilesMask))
                result.FileMask = FilesMask;

            return result;
        }

        /// <summary>
        /// A page holding 3 files and 2 folders adds 3 to the counter.
        /// </summary>
        private int IncrementFileCounter(FtpItem item)
        {
            if (!(item is FtpFile))
                return 0;

            return 1;
        }

        /// <summary>
        /// On the first stage this returns null so the walk starts fresh from FtpFolder; on later
        /// stages it returns the stored queue.
        /// </summary>
        private string GetPreviousPageInfo()
        {
            string result = null;
            if (Stage > 1)
                result = RecursiveItemQueue;
            return result;
        }

        /// <summary>
        /// Files and folders go to their own helpers; an item that is neither is ignored.
        /// </summary>
        private void UploadFtpItem(IFtpClient ftpClient, FtpItem item, TargetSiteInfo target)
        {
            var file = item as FtpFile;
            if (file is object)
            {
                UploadFtpFile(ftpClient, file, target);
                return;
            }

            var folder = item as FtpFolder;
            if (folder is object)
            {
                UploadFtpFolder(folder, target);
            }
        }

        /// <summary>
        /// Builds the target path from the root folder and the entry's ContainingFolder, then makes
        /// sure it exists. Example: a root of "/sites/a/Docs/" is trimmed to "/sites/a/Docs", and
        /// with "in/2" this gives "/sites/a/Docs/in/2".
        /// </summary>
        private void UploadFtpFolder(
            FtpFolder folder,
            TargetSiteInfo target)
        {
            string fullServerPath = target.rootFolder.ServerRelativeUrl.TrimEnd('/') + "/" + folder.ContainingFolder;
            target.parentFolderService.GetOrCreateParentFolder(fullServerPath);
        }

        /// <summary>
        /// Resolves or creates the file's parent folder the same way, then calls AddFile with a
        /// lambda so the FTP download of file.Url happens only when AddFile invokes it.
        /// </summary>
        private void UploadFtpFile(
            IFtpClient ftpClient,
            FtpFile file,
            TargetSiteInfo target)
        {
            string fullServerPath = target.rootFolder.ServerRelativeUrl.TrimEnd('/') + "/" + file.ContainingFolder;
            var parentFolder = target.parentFolderService.GetOrCreateParentFolder(fullServerPath);

            target.targetSite.AddFile(
                parentFolder,
                file.Name,
                () => ftpClient.DownloadFile(file.Url),
                IsOverwrite);
        }

        /// <summary>
        /// Bundles the site, the folder-creation service and the root folder so each upload helper
        /// takes them as one argument.
        /// </summary>
        private class TargetSiteInfo
        {
            public SharePoint targetSite;
            public SharePointFolderCreationService parentFolderService;
            public Folder rootFolder;
        }
    }
}

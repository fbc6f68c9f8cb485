/*
 * Copies files from a SharePoint folder to an FTP folder as a staged workflow action, one page of
 * list items per stage. ActionBody checks the arguments and tokens, connects to FTP, and builds a
 * CAML query for the folder, recursive over files when requested and resumed from the stored page
 * info. Each file item whose name matches the mask is downloaded and uploaded under the matching
 * relative FTP path, with FTP folders created first. After the page, the next page info is stored
 * in GetItemsQueryPageInfo for the following stage, and the action returns counts, bytes and a
 * timing summary.
 */
using FenmeBex.Activities.Common;
using WelteNo.Common;
using PecuniaCommunication.Data;
using WelteNo.Common.DocumentLibrary;
using WelteNo.Common.Lists;
using WelteNo.Common.Network;
using Microsoft.SharePoint.Client;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace WelteNo
{
    public class UploadDocumentsToFtpFolderInput : WFActionInput
    {
        public string FilesMask { get; set; }
        public string FtpFolder { get; set; }
        public string FolderUrlForDownload { get; set; }
        public int Recursive { get; set; }
        public int Overwrite { get; set; }
    }

    public class UploadDocumentsToFtpFolderOutput : WFActionOutput
    {
        /// <summary>
        /// These totals cover only the files uploaded during the current stage's page, not earlier
        /// stages.
        /// </summary>
        public int FilesAffected { get; set; }
        public long TotalBytesAffected { get; set; }
        public string AdditionalInformation { get; set; }
    }

    [WFAction(ID = "{8AE153E2-F842-44C5-B7BC-651A7BD4B150}")]
    public class UploadDocumentsToFtpFolder : DirectActionWF<UploadDocumentsToFtpFolderInput, UploadDocumentsToFtpFolderOutput>
    {
        #region ActionProperties
        public string FilesMask { get; set; }
        public string FtpFolder { get; set; }
        public string FolderUrlForDownload { get; set; }
        public RecurseMode Recursive { get; set; }
        public OverwriteMode Overwrite { get; set; }
        protected bool IsOverwrite => Overwrite == OverwriteMode.Overwrite;
        protected bool IsRecursive => Recursive == RecurseMode.Yes;
        #endregion

        #region StoredProperties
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
        /// <summary>
        /// Written at the end of every stage and required from stage 2 on; unlike the other stored
        /// values, its setter is public.
        /// </summary>
        [WFStoreProperty]
        public string GetItemsQueryPageInfo { get; set; }
        #endregion

        public UploadDocumentsToFtpFolder(UploadDocumentsToFtpFolderInput input) : base(input)
        {
            FilesMask = input.FilesMask;
            FtpFolder = input.FtpFolder;
            FolderUrlForDownload = input.FolderUrlForDownload;
            Recursive = (RecurseMode)input.Recursive;
            Overwrite = (OverwriteMode)input.Overwrite;
        }

        protected void ValidateArguments()
        {
            // A blank FTP folder defaults to the root, while a blank SharePoint folder URL throws
            // before any connection is made.
            if (string.IsNullOrWhiteSpace(FtpFolder))
                FtpFolder = "/";
            if (string.IsNullOrWhiteSpace(FolderUrlForDownload))
                throw new ParameterEmptyException(nameof(FolderUrlForDownload));
        }

        protected override async Task<UploadDocumentsToFtpFolderOutput> ActionBody()
        {
            // Started before validation, so the reported time includes the token checks and the
            // FTP connection.
            var clock = Stopwatch.StartNew();
            ValidateArguments();

            // Either check returning true ends the stage with an empty output, before any FTP
            // connection exists.
            if (await CheckSharePointTokenIncludedAsync())
                return new UploadDocumentsToFtpFolderOutput();
            if (await CheckFtpTokenIncludedAsync(FtpOptions, TokenFTP, LoginPassFTP))
                return new UploadDocumentsToFtpFolderOutput();
            var ftpClient = await Connect(TokenFTP, FtpOptions);

            using (ftpClient)
            {
                var sourceFolder = sourceSP.Web.GetFolderByServerRelativeUrl(FolderUrlForDownload);

                // RowLimit sets the page size, and each stage processes one page.
                var getChildItemsQuery = new CamlGetAllItems(sourceFolder.ServerRelativeUrl)
                {
                    RowLimit = StagedAction.RowLimit
                };
                if (IsRecursive)
                {
                    getChildItemsQuery.SetRecursiveFileScopeOnly();
                }

                // On the first stage the page info is null, so the query starts at the first page.
                var camlQuery = getChildItemsQuery.GetQueryUsingPageInfo(GetPreviousPageInfo());

                var items = sourceFolder.Files.GetAll(sourceSP.cnt, camlQuery);

                var ftpFolderCreator = new FtpFolderCreator(ftpClient);

                // Mask matching is case-insensitive and applies to the file name alone, never to
                // folder parts.
                var filesToCopy = new PatternSet(FilesMask)
                {
                    CaseSensitive = false,
                    MayTraverseSymbolicLinks = false,
                    RecursiveSearch = false
                };

                var filesCounter = 0;
                var totalFilesLength = 0L;
                foreach (var item in items)
                {
                    // Folder rows are skipped and add nothing to the counters.
                    if (!IsFileItem(item))
                        continue;

                    var fileName = (string)item["FileLeafRef"];

                    if (!filesToCopy.IsMatch(fileName))
                        continue;

                    // The item's _UIVersion is passed with its name to GetFileInfo, whose result
                    // drives both the download and the byte total.
                    int fileVersion = (int)item["_UIVersion"];
                    var fileInfo = await GetFileInfo(item, fileName, fileVersion).ConfigureAwait(false);
                    // The content stream is disposed after the upload, even when the upload
                    // throws.
                    using (var fileContent = await DownloadFile(fileInfo).ConfigureAwait(false))
                    {
                        var ftpItemPath = GetFtpItemPath(sourceFolder, item);
                        // The FTP folder is created before the upload, so nested items land in
                        // existing paths.
                        CreateFtpFolderForItem(ftpFolderCreator, ftpItemPath);
                        CopyItemToFtpFolder(ftpClient, ftpItemPath, fileContent);
                    }

                    filesCounter = filesCounter + 1;
                    totalFilesLength += fileInfo.FileSize;
                }

                // The next page info is computed from the returned items only after the loop, so
                // an exception inside the loop leaves the stored value unchanged.
                var getAllItemsQueryReturned = new GetAllItemsQueryReturned(items);
                GetItemsQueryPageInfo = getAllItemsQueryReturned.WriteMoreItemsPageInfo();

                clock.Stop();

                return new UploadDocumentsToFtpFolderOutput
                {
                    FilesAffected = filesCounter,
                    TotalBytesAffected = totalFilesLength,
                    AdditionalInformation = CreateExecutionSummary(clock, getAllItemsQueryReturned.GetSummary(), ftpClient.Host, Stage)
                };
            }
        }

        /// <summary>
        /// FSObjType is compared as a string with FSObjectType.File.
        /// </summary>
        private static bool IsFileItem(ListItem item)
        {
            return (string)item["FSObjType"] == FSObjectType.File;
        }

        private void CopyItemToFtpFolder(IFtpClient client, string ftpItemPath, Stream itemContent)
        {
            client.UploadFile(ftpItemPath, itemContent, GetOverwriteOption());
        }

        /// <summary>
        /// Path.GetDirectoryName keeps everything before the last separator, so "/out/sub/a.txt"
        /// yields the "/out/sub" folder, with separators as the platform returns them.
        /// </summary>
        private static void CreateFtpFolderForItem(FtpFolderCreator folderCreator, string ftpItemPath)
        {
            string folderPath = Path.GetDirectoryName(ftpItemPath);
            folderCreator.CreateFolder(folderPath);
        }

        /// <summary>
        /// Without overwrite, an existing FTP file is treated as an error rather than being
        /// skipped.
        /// </summary>
        private FileExistsOption GetOverwriteOption()
        {
            if (IsOverwrite == false)
                return FileExistsOption.TreatAsError;

            return FileExistsOption.Overwrite;
        }

        /// <summary>
        /// Example: a root of "/sites/a/Docs" and FileRef "/sites/a/Docs/In/x.txt" give
        /// "/In/x.txt". A FileRef outside the root throws InvalidOperationException.
        /// </summary>
        private string GetFolderRelativePath(Folder rootFolder, ListItem item)
        {
            string fileRef = (string)item["FileRef"];
            if (fileRef.StartsWith(rootFolder.ServerRelativeUrl) == false)
            {
                string message = $"The item's url '{fileRef}' doesn't begin with root folder url '{rootFolder.ServerRelativeUrl}'";
                throw new InvalidOperationException(message);
            }

            return fileRef.Substring(rootFolder.ServerRelativeUrl.Length);
        }

        /// <summary>
        /// Example: FtpFolder "/out/" with "/In/x.txt" gives "/out/In/x.txt", and a root of "/" is
        /// trimmed to "", giving "/In/x.txt".
        /// </summary>
        private string GetFtpItemPath(Folder rootFolder, ListItem item)
        {
            return FtpFolder.TrimEnd('/') + GetFolderRelativePath(rootFolder, item);
        }

        /// <summary>
        /// Stage 1 starts without page info; a later stage with no stored page info throws rather
        /// than restarting from the first page.
        /// </summary>
        private string GetPreviousPageInfo()
        {
            if (Stage <= 1)
                return null;

            return GetItemsQueryPageInfo ??
                throw new InvalidOperationException("The page info cannot be empty at this stage.");
        }
    }
}

/*
 * Downloads one file from an FTP server into a SharePoint document library folder as a workflow
 * action. The FTP path is split at its last slash: the folder part opens the FTP client, and the
 * name part is fetched and used as the default target name. The file is added with AddFile through
 * a download callback, and FileExistsOption decides whether an existing file is overwritten.
 */
using FenmeBex.Activities.Common;
using WelteNo.Common.DocumentLibrary;
using Microsoft.SharePoint.Client;
using WelteNo.Common.Network;
using System.Threading.Tasks;

namespace WelteNo
{
    public class FtpDownloadDocumentInput : WFActionInput
    {
        public string FtpServerRelativeUrl { get; set; }
        public string DocumentLibraryUrl { get; set; }
        public string FileName { get; set; }
        public int FileExistsOption { get; set; }
    }

    public class FtpDownloadDocumentOutput : WFActionOutput
    {
    }

    [WFAction(ID = "{4B7CDAAE-25E5-4C3A-BE9F-300D01225E70}")]
    public class FtpDownloadDocument : DirectActionWF<FtpDownloadDocumentInput, FtpDownloadDocumentOutput>
    {
        #region ActionProperties
        public string FtpServerRelativeUrl { get; set; }
        public string DocumentLibraryUrl { get; set; }
        public string FileName { get; set; }
        public OverwriteMode FileExistsOption { get; set; }
        private bool IsOverwrite => FileExistsOption == OverwriteMode.Overwrite;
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
        #endregion

        public FtpDownloadDocument(FtpDownloadDocumentInput input) : base(input)
        {
            FtpServerRelativeUrl = input.FtpServerRelativeUrl;
            DocumentLibraryUrl = input.DocumentLibraryUrl;
            FileName = input.FileName;
            FileExistsOption = (OverwriteMode)input.FileExistsOption;
        }

        /// <summary>
        /// Only the library URL is required; a blank FTP path is not rejected here.
        /// </summary>
        protected void ValidateArguments()
        {
            if (string.IsNullOrWhiteSpace(DocumentLibraryUrl))
                throw new ParameterEmptyException(nameof(DocumentLibraryUrl));
        }

        protected override async Task<FtpDownloadDocumentOutput> ActionBody()
        {
            ValidateArguments();
            // Null becomes "" so the splitting below never dereferences null.
            var ftpPath = FtpServerRelativeUrl ?? "";
            var separator = ftpPath.LastIndexOf('/');
            // Examples: "/in/data/a.csv" has its slash at 8, giving the folder "/in/data" and the
            // name "a.csv". "/a.csv" has its slash at 0 and "a.csv" has none (-1); both give the
            // folder "/" and the name "a.csv".
            var remoteFolder = separator > 0 ? ftpPath.Substring(0, separator) : "/";
            var remoteName = ftpPath.Substring(separator + 1);
            // A blank FileName keeps the remote name as the target name.
            var fileName = string.IsNullOrWhiteSpace(FileName) ? remoteName : FileName;
            var sp = SharePoint.Create(DocumentLibraryUrl, null);
            var folder = sp.GetFolderByAbsoluteUrl(DocumentLibraryUrl);
            using (IFtpClient client = FtpClientFactory.Create(FtpOptions, LoginPassFTP, remoteFolder))
            {
                // The download lambda runs inside the using block, so the client is still open
                // when AddFile invokes it.
                sp.AddFile(folder, fileName, () => client.DownloadFile(remoteName), IsOverwrite);
            }
            // The trailing slash is trimmed so the logged target path has exactly one separator
            // before the file name.
            WriteToLog(string.Format("The file '{0}' has been downloaded to '{1}'.", FtpServerRelativeUrl, DocumentLibraryUrl.TrimEnd('/') + "/" + fileName));
            return new FtpDownloadDocumentOutput { Succeded = true };
        }
    }
}

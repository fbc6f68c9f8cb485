using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client;
using WelteNo.Common.DocumentLibrary;
using WelteNo.Common.Network;

namespace WelteNo
{
    /// <summary>
    /// What the actions that copy documents between the workflow's site and an FTP server share: the site they read,
    /// the FTP connection, the documents' content and the summary of a run.
    /// </summary>
    public abstract partial class DirectActionWF<T, V>
    {
        /// <summary>
        /// The workflow's site the documents are read from; CheckSharePointTokenIncludedAsync opens it.
        /// </summary>
        protected SharePoint sourceSP { get; private set; }

        /// <summary>
        /// Opens the workflow's site with the credentials SetAuthentication saved; true when the action has to wait
        /// for a new SharePoint token (see SharePoint.CheckTokenByNewOrAutoAsync).
        /// </summary>
        protected Task<bool> CheckSharePointTokenIncludedAsync()
        {
            sourceSP = new SharePoint(this);
            return sourceSP.CheckTokenByNewOrAutoAsync(InputText("TokenSharePoint"), InputText("TokenSPAutoLogon"), InputText("LoginPassSharePoint"));
        }

        /// <summary>
        /// True when the action has to wait for an FTP token. The FTP server takes the login SetAuthentication saved
        /// (LoginPassFTP), so no token is ever awaited.
        /// </summary>
        protected Task<bool> CheckFtpTokenIncludedAsync(string ftpOptions, string tokenFtp, string loginPassFtp)
        {
            return Task.FromResult(false);
        }

        /// <summary>
        /// A connection to the FTP server of the options, at its root folder, with the saved login (no action saves an
        /// FTP token).
        /// </summary>
        protected Task<IFtpClient> Connect(string tokenFtp, string ftpOptions)
        {
            return Task.FromResult(FtpClientFactory.Create(ftpOptions, InputText("LoginPassFTP"), "/"));
        }

        /// <summary>
        /// The file of a document item of the source site, with its size.
        /// </summary>
        protected async Task<DocumentFileInfo> GetFileInfo(ListItem item, string fileName, int fileVersion)
        {
            var file = await sourceSP.GetFileByUrlAsync((string)item["FileRef"]).ConfigureAwait(false);
            return new DocumentFileInfo { File = file, Name = fileName, Version = fileVersion, FileSize = file.Length };
        }

        /// <summary>
        /// The content of a document of the source site.
        /// </summary>
        protected async Task<Stream> DownloadFile(DocumentFileInfo fileInfo)
        {
            WriteToServerLog("Reading '{0}', version {1}.{2}, {3} bytes.", fileInfo.Name, fileInfo.Version / 512, fileInfo.Version % 512, fileInfo.FileSize);
            return (await sourceSP.DownloadFileAsync(fileInfo.File).ConfigureAwait(false)).ToDownloadStream();
        }

        /// <summary>
        /// What a run did, for the action's AdditionalInformation.
        /// </summary>
        protected string CreateExecutionSummary(Stopwatch clock, string querySummary, string host, int stage)
        {
            return string.Format("Stage {0}: {1}; FTP server {2}; {3:0.###} s.", stage, querySummary, host, clock.Elapsed.TotalSeconds);
        }
    }
}

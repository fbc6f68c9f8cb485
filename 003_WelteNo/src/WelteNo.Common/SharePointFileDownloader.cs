/*
 * Downloads a SharePoint file's whole content as a byte array, by server-relative URL or by File
 * object, with a synchronous and an asynchronous form of each. The URL overloads get the File
 * through the WelteNo.SharePoint wrapper and pass it on to the File overloads. Those queue
 * OpenBinaryStream in a new query of the wrapper and run it with a fixed error message. The
 * returned stream is then copied into memory.
 */
using System.IO;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client;
using File = Microsoft.SharePoint.Client.File;

namespace WelteNo.Common
{
    /// <summary>
    /// Downloads files of a SharePoint site.
    /// </summary>
    public class SharePointFileDownloader
    {
        private readonly WelteNo.SharePoint sharePoint;

        public SharePointFileDownloader(WelteNo.SharePoint sharePoint)
        {
            this.sharePoint = sharePoint;
        }

        public IFileDownloadInfo DownloadFile(string serverRelativeUrl)
        {
            return DownloadFile(sharePoint.GetFileByUrl(serverRelativeUrl));
        }

        public async Task<IFileDownloadInfo> DownloadFileAsync(string serverRelativeUrl)
        {
            // ConfigureAwait(false) on both awaits lets the continuations run without the caller's
            // synchronization context.
            return await DownloadFileAsync(await sharePoint.GetFileByUrlAsync(serverRelativeUrl).ConfigureAwait(false)).ConfigureAwait(false);
        }

        public IFileDownloadInfo DownloadFile(File file)
        {
            ClientResult<Stream> content = null;
            // The lambda assigns content, and a ClientResult's Value is filled only once the query
            // has executed, so Value is read after ExecuteQuery returns.
            sharePoint.NewQuery().ExecuteQuery(() => content = file.OpenBinaryStream(), "Could not download the file.");
            return ToDownloadInfo(content.Value);
        }

        public async Task<IFileDownloadInfo> DownloadFileAsync(File file)
        {
            ClientResult<Stream> content = null;
            await sharePoint.NewQuery().ExecuteQueryAsync(() => content = file.OpenBinaryStream(), "Could not download the file.").ConfigureAwait(false);
            return ToDownloadInfo(content.Value);
        }

        private static IFileDownloadInfo ToDownloadInfo(Stream stream)
        {
            // ToArray copies the buffered bytes, so the returned info still holds the content
            // after the MemoryStream is disposed.
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return new FileDownloadInfo(memory.ToArray());
            }
        }
    }
}

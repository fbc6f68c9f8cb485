using System.IO;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client;
using WelteNo.Common;
using File = Microsoft.SharePoint.Client.File;

namespace FenmeBex.Activities.Common
{
    /// <summary>
    /// SharePoint client helpers of the Word, Excel, PDF and image actions.
    /// </summary>
    public static partial class SpExtensions
    {
        /// <summary>
        /// The file at an absolute or server-relative URL of the web, loaded; null where there is none.
        /// </summary>
        public static async Task<File> GetFileByUrlAsync(this Web web, string url)
        {
            var file = web.GetFileByServerRelativeUrl(HwActivityUtils.GetRelativeUrl(url));
            try
            {
                return await file.ExecuteQueryAsync().ConfigureAwait(false);
            }
            catch (ServerException exc) when (exc.ServerErrorCode == -2147024894)
            {
                return null;
            }
        }

        /// <summary>
        /// The file at an absolute or server-relative URL of the web, loaded.
        /// </summary>
        public static async Task<File> GetFileByUrlAsyncCached(this Web web, string url)
        {
            var file = await web.GetFileByUrlAsync(url).ConfigureAwait(false);
            if (file == null)
            {
                throw new HweItemNotFoundException(string.Format("File not found at '{0}'.", url));
            }
            return file;
        }

        /// <summary>
        /// The file at a server-relative URL of the web, loaded.
        /// </summary>
        public static Task<File> GetFileByServerRelativeUrlAsync(this Web web, string serverRelativeUrl)
        {
            return web.GetFileByServerRelativeUrl(serverRelativeUrl).ExecuteQueryAsync();
        }

        /// <summary>
        /// The content of a file, read at once.
        /// </summary>
        public static async Task<ClientResult<Stream>> OpenBinaryStreamAsync(this File file)
        {
            ClientResult<Stream> content = null;
            await new RetryableClientQuery(file.Context).ExecuteQueryAsync(() => content = file.OpenBinaryStream(), "Could not download the file.").ConfigureAwait(false);
            return content;
        }

        /// <summary>
        /// The content of a file.
        /// </summary>
        public static async Task<IFileDownloadInfo> DownloadFile(this File file)
        {
            using (var memory = new MemoryStream())
            {
                (await file.OpenBinaryStreamAsync().ConfigureAwait(false)).Value.CopyTo(memory);
                return new FileDownloadInfo(memory.ToArray());
            }
        }
    }
}

using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client;
using WelteNo.Common;
using File = Microsoft.SharePoint.Client.File;

namespace FenmeBex.Activities.Common
{
    /// <summary>
    /// SharePoint client helpers of the document and attachment actions.
    /// </summary>
    public static partial class SpExtensions
    {
        /// <summary>
        /// Loads a client object (a file, an item, ...) and gives it back.
        /// </summary>
        public static async Task<T> ExecuteQueryAsync<T>(this T clientObject) where T : ClientObject
        {
            // Loads the default properties with retries and returns the same instance for
            // chaining; ConfigureAwait(false) avoids resuming on the caller's context.
            await new RetryableClientQuery(clientObject.Context).ExecuteQueryAsync(() => clientObject.Context.Load(clientObject)).ConfigureAwait(false);
            return clientObject;
        }

        /// <summary>
        /// The content of a file.
        /// </summary>
        public static Task<IFileDownloadInfo> DownloadFile(this Web web, File file)
        {
            return file.DownloadFile();
        }

        /// <summary>
        /// The list that holds an item's URL with its id (…/DispForm.aspx?ID=n); null for a URL without an id.
        /// </summary>
        public static List GetByItemUrlIdIncluded(this ListCollection lists, string itemUrl)
        {
            // Only the text after the first '?' counts: '…/DispForm.aspx?ID=5&Source=x' finds the
            // list, while '…?IDX=5' or a URL with no '?' gives null.
            var query = itemUrl.Contains("?") ? itemUrl.Substring(itemUrl.IndexOf('?') + 1) : "";
            if (!query.Split('&').Any(p => p.StartsWith("ID=", System.StringComparison.OrdinalIgnoreCase))) return null;
            var list = ((ClientContext)lists.Context).Web.GetList(itemUrl);
            lists.Context.Load(list, l => l.RootFolder.ServerRelativeUrl);
            // Runs without the retry wrapper, and also sends anything else already queued on the
            // context.
            lists.Context.ExecuteQuery();
            return list;
        }

        public static AttachmentDownloader ToDownloader(this Attachment attachment)
        {
            return new AttachmentDownloader(attachment);
        }

        /// <summary>
        /// Runs what is queued on the context, with retries; true when it went through.
        /// </summary>
        public static Task<bool> ExecuteForSuccessOrRetryAsync(this ClientContext context)
        {
            // Nothing new is queued; it returns true or throws, never false.
            return new RetryableClientQuery(context).ExecuteQueryAsync();
        }
    }
}

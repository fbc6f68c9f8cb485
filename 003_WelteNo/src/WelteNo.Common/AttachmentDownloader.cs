using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using Microsoft.SharePoint.Client;

namespace WelteNo.Common
{
    /// <summary>
    /// Downloads a list item's attachment (a file at the attachment's URL).
    /// </summary>
    public class AttachmentDownloader
    {
        private readonly Attachment attachment;

        public AttachmentDownloader(Attachment attachment)
        {
            this.attachment = attachment;
        }

        /// <summary>
        /// The attachment's content, which must be larger than the given size (by default: not empty).
        /// </summary>
        public async Task<IFileDownloadInfo> EnsureLargerThanBytes(long bytes = 0)
        {
            var web = ((ClientContext)attachment.Context).Web;
            var download = await web.DownloadFile(web.GetFileByServerRelativeUrl(attachment.ServerRelativeUrl)).ConfigureAwait(false);
            var length = download.ToMemoryStream().Length;
            if (length <= bytes)
                throw new HweException(string.Format("The attachment '{0}' could not be downloaded: it has {1} bytes.", attachment.FileName, length));
            return download;
        }
    }
}

using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using Microsoft.SharePoint.Client;
using WelteNo.Common;
using File = Microsoft.SharePoint.Client.File;

namespace WelteNo
{
    /// <summary>
    /// Opening the workflow's site for the document actions, and loading and reading their files.
    /// </summary>
    public partial class SharePoint
    {
        /// <summary>
        /// A context of the workflow's site for an action, with its TokenOrLoginPass input (where it has one and it
        /// is set), else the credentials SetAuthentication saved.
        /// </summary>
        public static ClientContext Client(IDirectActionWF action)
        {
            var property = action.GetType().GetProperty("TokenOrLoginPass");
            return action.GetClientContext(null, property == null ? null : property.GetValue(action) as string);
        }

        /// <summary>
        /// The file at an absolute or server-relative URL, with its list item; null where there is none and
        /// throwExceptionOnAbsent is false.
        /// </summary>
        public async Task<File> LoadFileAsync(string url, bool throwExceptionOnAbsent)
        {
            try
            {
                return await GetFileByUrlAsync(url, f => f.ListItemAllFields).ConfigureAwait(false);
            }
            catch (HweItemNotFoundException) when (!throwExceptionOnAbsent)
            {
                return null;
            }
        }

        public Task<IFileDownloadInfo> DownloadFileByServerRelativeUrlAsync(string serverRelativeUrl)
        {
            return DownloadFileAsync(serverRelativeUrl);
        }

        public Task<IFileDownloadInfo> GetFileFromFileUrlAsync(File file)
        {
            return DownloadFileAsync(file);
        }
    }
}

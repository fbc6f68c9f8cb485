using System.Net;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client;
using WelteNo.Common;
using File = Microsoft.SharePoint.Client.File;

namespace FenmeBex.Activities.Common
{
    /// <summary>
    /// Reads files of SharePoint with given credentials.
    /// </summary>
    public static class ActivityFunctions
    {
        /// <summary>
        /// The content of a file, read from its site with the credentials.
        /// </summary>
        public static async Task<IFileDownloadInfo> DownloadFileAsync(File file, ICredentials credentials)
        {
            using (var context = new ClientContext(file.Context.Url) { Credentials = credentials })
            {
                return await context.Web.GetFileByServerRelativeUrl(file.ServerRelativeUrl).DownloadFile().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The content of a file to read, from its site with the credentials.
        /// </summary>
        public static Task<IFileDownloadInfo> OpenFileAsync(File file, ICredentials credentials)
        {
            return DownloadFileAsync(file, credentials);
        }
    }
}

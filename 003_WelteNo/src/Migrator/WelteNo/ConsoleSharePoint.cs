using System.Threading;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client;

namespace WelteNo
{
    /// <summary>
    /// The SharePoint context SharePoint.SetRelativeWebRequestContext prepared for the running action.
    /// </summary>
    public static class ConsoleSharePoint
    {
        private static readonly AsyncLocal<ClientContext> availableContext = new AsyncLocal<ClientContext>();

        public static ClientContext AvailableContext
        {
            get { return availableContext.Value; }
            set { availableContext.Value = value; }
        }

        /// <summary>
        /// The URL of the site the prepared context is for.
        /// </summary>
        public static string EnterSiteUrl()
        {
            return AvailableContext.Url;
        }

        /// <summary>
        /// A file of the prepared site, or of the web, by URL.
        /// </summary>
        public static Task<byte[]> DownloadBytesAsync(string url)
        {
            string fileName;
            using (var content = new SharePoint(AvailableContext).GetFileFromSharePointOrHttp(url, out fileName))
            {
                return Task.FromResult(content.ToArray());
            }
        }
    }
}

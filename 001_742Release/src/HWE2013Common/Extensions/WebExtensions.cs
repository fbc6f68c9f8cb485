using FenmeBex.Activities.Common;
using Microsoft.SharePoint.Client;

namespace HWE2013Common.Extensions
{
    public static class WebExtensions
    {
        /// <summary>
        /// The file at an absolute or server-relative URL.
        /// </summary>
        public static File GetFile(this Web web, string url)
        {
            return web.GetFileByServerRelativeUrl(HwActivityUtils.GetRelativeUrl(url));
        }
    }
}

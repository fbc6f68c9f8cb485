using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using WelteNo;

namespace FenmeBex.Activities.Common
{
    /// <summary>
    /// Helpers the actions import with "using static": opening SharePoint for the running action, and URLs.
    /// </summary>
    public static class HwActivityUtils
    {
        /// <summary>
        /// The site that holds a URL, for the running action, with a login/password or token container (null: the
        /// credentials the workflow saved).
        /// </summary>
        public static Task<SharePoint> CreateContextAsyncEx(string url, string tokenOrLoginPass)
        {
            return Task.FromResult(SharePoint.Create(url, tokenOrLoginPass));
        }

        /// <summary>
        /// The server-relative URL of an absolute URL, with its escapes undone; a relative URL stays as it is.
        /// </summary>
        public static string GetRelativeUrl(string url)
        {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || uri.IsFile) return url;
            return Uri.UnescapeDataString(uri.AbsolutePath);
        }

        public static string JoinStrings(this IEnumerable<string> values, string separator)
        {
            return string.Join(separator, values);
        }
    }
}

// Stand-in for SharePoint itself (the server behind Microsoft.SharePoint.Client): URL rules of the in-memory farm.
using System;

namespace Microsoft.SharePoint.Client.Farm
{
    internal static class UrlUtility
    {
        /// <summary>
        /// A server-relative path: absolute URLs lose their host, the trailing slash goes, escapes are undone.
        /// </summary>
        public static string Normalize(string url)
        {
            if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                url = new Uri(url).AbsolutePath;
            url = Uri.UnescapeDataString(url).TrimEnd('/');
            return url.StartsWith("/") ? url : "/" + url;
        }

        public static bool IsSameOrUnder(string url, string parent)
        {
            url = Normalize(url);
            parent = Normalize(parent);
            return string.Equals(url, parent, StringComparison.OrdinalIgnoreCase)
                || url.StartsWith(parent == "/" ? "/" : parent + "/", StringComparison.OrdinalIgnoreCase);
        }

        public static string Combine(string folderUrl, string name)
        {
            return folderUrl.TrimEnd('/') + "/" + name;
        }
    }
}

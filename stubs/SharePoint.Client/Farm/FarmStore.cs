// Stand-in for SharePoint itself (the server behind Microsoft.SharePoint.Client): the process-wide in-memory farm.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Client.Farm
{
    /// <summary>
    /// The webs of the in-memory farm by URL; a web is created empty the first time a context opens its URL.
    /// </summary>
    internal static class FarmStore
    {
        public static readonly object Sync = new object();
        private static readonly List<WebNode> webs = new List<WebNode>();

        public static WebNode OpenWeb(string url)
        {
            var uri = new Uri(url, UriKind.Absolute);
            var full = (uri.GetLeftPart(UriPartial.Path)).TrimEnd('/');
            lock (Sync)
            {
                var web = FindWeb(full);
                if (web != null) return web;
                web = webs.Where(w => IsUnder(full, w.Url)).OrderByDescending(w => w.Url.Length).FirstOrDefault();
                if (web != null) return web;
                web = new WebNode(full);
                webs.Add(web);
                return web;
            }
        }

        public static WebNode FindWeb(string url)
        {
            lock (Sync)
                return webs.FirstOrDefault(w => string.Equals(w.Url, url.TrimEnd('/'), StringComparison.OrdinalIgnoreCase));
        }

        public static WebNode FindParent(WebNode web)
        {
            lock (Sync)
                return webs.Where(w => IsUnder(web.Url, w.Url)).OrderByDescending(w => w.Url.Length).FirstOrDefault();
        }

        private static bool IsUnder(string url, string parentUrl)
        {
            return url.StartsWith(parentUrl + "/", StringComparison.OrdinalIgnoreCase);
        }
    }
}

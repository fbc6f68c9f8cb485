// Stand-in for SharePoint itself (the server behind Microsoft.SharePoint.Client): the process-wide in-memory farm.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Client.Farm
{
    /// <summary>
    /// The webs of the in-memory farm by URL.
    /// </summary>
    internal static class FarmStore
    {
        public static readonly object Sync = new object();
        private static readonly List<WebNode> webs = new List<WebNode>();

        /// <summary>
        /// The web a URL names or lies in. Below an existing web, a first path segment that is none of its folders,
        /// no system folder (_…, Lists) and no page names a new sub web; under no web, a new top web is made.
        /// </summary>
        public static WebNode OpenWeb(string url)
        {
            var uri = new Uri(url, UriKind.Absolute);
            var full = uri.GetLeftPart(UriPartial.Path).TrimEnd('/');
            lock (Sync)
            {
                var web = FindWeb(full);
                if (web != null) return web;
                var parent = FindParentOf(full);
                if (parent != null)
                {
                    var segment = full.Substring(parent.Url.Length + 1).Split('/')[0];
                    var name = Uri.UnescapeDataString(segment);
                    if (name.StartsWith("_") || name.Contains(".") || name == "Lists"
                        || parent.RootFolder.Folders.Any(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)))
                        return parent;
                    full = parent.Url + "/" + segment;
                }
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
                return FindParentOf(web.Url);
        }

        /// <summary>
        /// The top web of the site collection a web belongs to.
        /// </summary>
        public static WebNode TopWeb(WebNode web)
        {
            var parent = FindParent(web);
            return parent == null ? web : TopWeb(parent);
        }

        private static WebNode FindParentOf(string url)
        {
            return webs.Where(w => url.StartsWith(w.Url + "/", StringComparison.OrdinalIgnoreCase)).OrderByDescending(w => w.Url.Length).FirstOrDefault();
        }
    }
}

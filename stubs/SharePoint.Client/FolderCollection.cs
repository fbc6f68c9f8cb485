// Stand-in for Microsoft.SharePoint.Client (CSOM): the sub folders of an in-memory folder.
using System;
using System.Linq;
using Microsoft.SharePoint.Client.Farm;

namespace Microsoft.SharePoint.Client
{
    public class FolderCollection : ClientObjectCollection<Folder>
    {
        private readonly Folder parent;

        internal FolderCollection(ClientRuntimeContext context, Folder parent)
            : base(context, () => parent.Node.Folders.Select(f => new Folder(context, () => f)).ToList())
        {
            this.parent = parent;
        }

        /// <summary>
        /// Adds a folder by a URL relative to this folder or server-relative; the folders on the way are made too.
        /// </summary>
        public Folder Add(string url)
        {
            FolderNode created = null;
            Context.AddQuery(() =>
            {
                var start = parent.Node;
                var path = url.StartsWith("/") ? UrlUtility.Normalize(url) : UrlUtility.Combine(start.ServerRelativeUrl, url.Trim('/'));
                if (!UrlUtility.IsSameOrUnder(path, start.ServerRelativeUrl)) throw ServerErrors.NotFound(url);
                created = start;
                foreach (var name in path.Substring(start.ServerRelativeUrl.TrimEnd('/').Length).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                    created = created.EnsureFolder(name, Context.UserLogin);
            });
            return new Folder(Context, () => created);
        }

        public Folder GetByUrl(string url)
        {
            return new Folder(Context, () =>
            {
                var folder = parent.Node.Folders.FirstOrDefault(f => string.Equals(f.Name, url.Trim('/'), StringComparison.OrdinalIgnoreCase))
                    ?? parent.Node.Web.FindFolder(url);
                if (folder == null) throw ServerErrors.NotFound(url);
                return folder;
            });
        }
    }
}

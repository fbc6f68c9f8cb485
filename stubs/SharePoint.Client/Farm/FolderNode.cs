// Stand-in for SharePoint itself (the server behind Microsoft.SharePoint.Client): a folder of the in-memory farm.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Client.Farm
{
    internal class FolderNode
    {
        public FolderNode(WebNode web, ListNode list, FolderNode parent, string name, string serverRelativeUrl)
        {
            Web = web;
            List = list;
            Parent = parent;
            Name = name;
            ServerRelativeUrl = serverRelativeUrl;
            if (list != null) Properties["vti_listname"] = list.Id.ToString("B").ToUpperInvariant();
        }

        public WebNode Web { get; }
        public ListNode List { get; }
        public FolderNode Parent { get; private set; }
        public string Name { get; private set; }
        public string ServerRelativeUrl { get; private set; }
        public Guid UniqueId { get; } = Guid.NewGuid();
        public List<FolderNode> Folders { get; } = new List<FolderNode>();
        public List<FileNode> Files { get; } = new List<FileNode>();
        public ItemNode Item { get; set; }
        public Dictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        /// <summary>
        /// The folder or file at this server-relative URL, at or below this folder; null where there is none.
        /// </summary>
        public object Find(string url)
        {
            if (string.Equals(url, ServerRelativeUrl, StringComparison.OrdinalIgnoreCase)) return this;
            var file = Files.FirstOrDefault(f => string.Equals(f.ServerRelativeUrl, url, StringComparison.OrdinalIgnoreCase));
            if (file != null) return file;
            var folder = Folders.FirstOrDefault(f => UrlUtility.IsSameOrUnder(url, f.ServerRelativeUrl));
            return folder == null ? null : folder.Find(url);
        }

        /// <summary>
        /// The sub folder with this name, created (with its list item, inside a list) where it is missing.
        /// </summary>
        public FolderNode EnsureFolder(string name, string user)
        {
            var folder = Folders.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
            if (folder != null) return folder;
            folder = new FolderNode(Web, List, this, name, UrlUtility.Combine(ServerRelativeUrl, name));
            Folders.Add(folder);
            if (List != null) folder.Item = List.NewItem(this, 1, user, folder, null);
            return folder;
        }

        /// <summary>
        /// Moves this folder under another folder, with a new name.
        /// </summary>
        public void MoveTo(FolderNode target, string name)
        {
            Parent.Folders.Remove(this);
            Parent = target;
            Name = name;
            target.Folders.Add(this);
            Rebase(UrlUtility.Combine(target.ServerRelativeUrl, name));
        }

        private void Rebase(string url)
        {
            ServerRelativeUrl = url;
            foreach (var folder in Folders) folder.Rebase(UrlUtility.Combine(url, folder.Name));
        }

        public void Delete()
        {
            foreach (var folder in Folders.ToList()) folder.Delete();
            foreach (var file in Files.ToList()) file.Delete();
            if (Item != null) List.Items.Remove(Item);
            if (Parent != null) Parent.Folders.Remove(this);
        }
    }
}

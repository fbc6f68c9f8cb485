// Stand-in for SharePoint itself (the server behind Microsoft.SharePoint.Client): a list or library of a web.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Client.Farm
{
    internal class ListNode : ISecurableNode
    {
        private int nextItemId = 1;

        public ListNode(WebNode web, string title, int templateType, string urlPath = null)
        {
            Web = web;
            Title = title;
            TemplateType = templateType;
            // SharePoint treats more templates as document libraries, form and wiki page libraries
            // among them; here any other template gives a plain list.
            BaseType = templateType == 101 || templateType == 109 || templateType == 116 ? 1 : 0;
            urlPath = urlPath ?? (BaseType == 1 ? "" : "Lists/") + new string(title.Where(char.IsLetterOrDigit).ToArray());
            var parent = web.RootFolder;
            foreach (var folder in Enumerable.Reverse(urlPath.Split('/')).Skip(1).Reverse()) parent = parent.EnsureFolder(folder, null);
            var urlName = urlPath.Substring(urlPath.LastIndexOf('/') + 1);
            RootFolder = new FolderNode(web, this, parent, urlName, UrlUtility.Combine(parent.ServerRelativeUrl, urlName));
            parent.Folders.Add(RootFolder);
            Fields.AddRange(FieldNode.ListColumns(BaseType == 1));
            var baseContentType = web.ContentTypes.First(c => c.Name == (BaseType == 1 ? "Document" : "Item"));
            ContentTypes.Add(new ContentTypeNode(baseContentType.Id + "00" + Id.ToString("N").ToUpperInvariant(), baseContentType.Name, baseContentType.Group, baseContentType));
            ContentTypes.Add(new ContentTypeNode("0x012000" + Id.ToString("N").ToUpperInvariant(), "Folder", "Folder Content Types", web.ContentTypes.First(c => c.Name == "Folder")));
        }

        public WebNode Web { get; }
        public Guid Id { get; } = Guid.NewGuid();
        public bool HasUniqueRoleAssignments { get; set; }
        public string Title { get; set; }
        public int TemplateType { get; }
        public int BaseType { get; }
        public bool ContentTypesEnabled { get; set; }
        public FolderNode RootFolder { get; }
        public List<FieldNode> Fields { get; } = new List<FieldNode>();
        public List<ContentTypeNode> ContentTypes { get; } = new List<ContentTypeNode>();
        public List<ItemNode> Items { get; } = new List<ItemNode>();

        /// <summary>
        /// A new item (0 item or file, 1 folder) in a folder of this list, created by a user.
        /// </summary>
        public ItemNode NewItem(FolderNode folder, int fileSystemObjectType, string user, FolderNode ownFolder, FileNode ownFile)
        {
            var item = new ItemNode(this, nextItemId++, folder, fileSystemObjectType) { FolderNode = ownFolder, FileNode = ownFile };
            var author = Web.EnsureUser(user ?? "SHAREPOINT\\system").UserValue;
            item.Values["Created"] = item.Values["Modified"] = DateTime.UtcNow;
            item.Values["Author"] = item.Values["Editor"] = author;
            item.Values["ContentTypeId"] = ContentTypes[fileSystemObjectType == 1 ? 1 : 0].Id;
            Items.Add(item);
            return item;
        }

        public void Delete()
        {
            RootFolder.Parent.Folders.Remove(RootFolder);
            Web.Lists.Remove(this);
        }
    }
}

// Stand-in for SharePoint itself (the server behind Microsoft.SharePoint.Client): a web of the in-memory farm.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Client.Farm
{
    internal partial class WebNode : ISecurableNode
    {
        private int nextPrincipalId = 1;

        public WebNode(string url)
        {
            Url = url;
            var path = new Uri(url).AbsolutePath.TrimEnd('/');
            ServerRelativeUrl = path.Length == 0 ? "/" : path;
            Title = path.Length == 0 ? "Home" : path.Substring(path.LastIndexOf('/') + 1);
            // A site comes with SharePoint's three default groups; its owners group owns them.
            var owners = AddGroup(Title + " Owners");
            foreach (var group in new[] { owners, AddGroup(Title + " Members"), AddGroup(Title + " Visitors") }) group.Owner = owners;
            RootFolder = new FolderNode(this, null, null, "", ServerRelativeUrl);
            Fields.AddRange(FieldNode.SiteColumns());
            // A web here starts with only these four content types, while a SharePoint site starts
            // with its many built-in ones.
            ContentTypes.Add(new ContentTypeNode("0x01", "Item", "List Content Types", null));
            ContentTypes.Add(new ContentTypeNode("0x0101", "Document", "Document Content Types", ContentTypes[0]));
            ContentTypes.Add(new ContentTypeNode("0x0120", "Folder", "Folder Content Types", ContentTypes[0]));
            // A link to a document: a page in a library whose URL column names the document.
            Fields.Add(new FieldNode("URL", "URL", FieldType.URL) { Group = "Base Columns" });
            ContentTypes.Add(new ContentTypeNode("0x01010A", "Link to a Document", "Document Content Types", ContentTypes[1]));
            ContentTypes[3].FieldLinks.Add("URL");
            // Limited Access, a role definition every SharePoint site has, is not among these.
            RoleDefinitions.AddRange(new[] { "Full Control", "Design", "Edit", "Contribute", "Read" });
            var designCatalog = new ListNode(this, "Composed Looks", (int)ListTemplateType.DesignCatalog, "_catalogs/design");
            designCatalog.Fields.Add(new FieldNode("Name", "Name", FieldType.Text));
            foreach (var link in new[] { "MasterPageUrl", "ThemeUrl", "ImageUrl", "FontSchemeUrl" })
                designCatalog.Fields.Add(new FieldNode(link, link, FieldType.URL));
            Lists.Add(designCatalog);
        }

        public Guid Id { get; } = Guid.NewGuid();
        public bool HasUniqueRoleAssignments { get; set; }
        public string Url { get; }
        public string ServerRelativeUrl { get; }
        public string Title { get; set; }
        public string MasterUrl { get; set; } = "/_catalogs/masterpage/seattle.master";
        public string CustomMasterUrl { get; set; } = "/_catalogs/masterpage/seattle.master";
        public string[] Theme { get; set; } = new string[3]; // the composed look applied: color palette, font scheme, background image
        public FolderNode RootFolder { get; }
        public List<ListNode> Lists { get; } = new List<ListNode>();
        public List<FieldNode> Fields { get; } = new List<FieldNode>();
        public List<ContentTypeNode> ContentTypes { get; } = new List<ContentTypeNode>();
        public List<PrincipalNode> Principals { get; } = new List<PrincipalNode>();
        public List<string> RoleDefinitions { get; } = new List<string>();
        public List<NavigationNodeData> TopNavigation { get; } = new List<NavigationNodeData>();
        public List<NavigationNodeData> QuickLaunch { get; } = new List<NavigationNodeData>();
        public bool UseSharedNavigation { get; set; }
        public short WorkDays { get; set; } = 62;
        public short WorkDayStartHour { get; set; } = 480;
        public short WorkDayEndHour { get; set; } = 1020;
        public uint LocaleId { get; set; } = 1033;

        /// <summary>
        /// The user or group with this login; users are added the first time they are named.
        /// </summary>
        public PrincipalNode EnsureUser(string login)
        {
            var user = Principals.FirstOrDefault(p => !p.IsGroup && string.Equals(p.LoginName, login, StringComparison.OrdinalIgnoreCase));
            // Any login not yet known becomes a user here, with the part after the last backslash
            // or bar as its name and that name as its email when it holds an @; SharePoint's
            // EnsureUser resolves the login against its directory and fails for an unknown one.
            if (user == null)
            {
                var name = login.Substring(login.LastIndexOfAny(new[] { '\\', '|' }) + 1);
                user = new PrincipalNode(nextPrincipalId++, login, name, false) { Email = name.Contains("@") ? name : null };
                Principals.Add(user);
            }
            return user;
        }

        public PrincipalNode AddGroup(string name)
        {
            var group = new PrincipalNode(nextPrincipalId++, name, name, true);
            Principals.Add(group);
            return group;
        }

        /// <summary>
        /// The list whose root folder holds this server-relative URL.
        /// </summary>
        public ListNode FindListByUrl(string serverRelativeUrl)
        {
            return Lists.Where(l => UrlUtility.IsSameOrUnder(serverRelativeUrl, l.RootFolder.ServerRelativeUrl))
                .OrderByDescending(l => l.RootFolder.ServerRelativeUrl.Length).FirstOrDefault();
        }

        public FolderNode FindFolder(string serverRelativeUrl)
        {
            return RootFolder.Find(UrlUtility.Normalize(serverRelativeUrl)) as FolderNode;
        }

        public FileNode FindFile(string serverRelativeUrl)
        {
            return RootFolder.Find(UrlUtility.Normalize(serverRelativeUrl)) as FileNode ?? ItemFile(UrlUtility.Normalize(serverRelativeUrl));
        }
    }
}

// Stand-in for Microsoft.SharePoint.Client (CSOM): a web of the in-memory SharePoint.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client.Farm;

namespace Microsoft.SharePoint.Client
{
    public partial class Web : SecurableObject
    {
        private readonly List<Action<WebNode>> changes = new List<Action<WebNode>>();

        internal Web(ClientRuntimeContext context, Func<object> resolver) : base(context, resolver)
        {
        }

        internal WebNode Node
        {
            get { return NodeAs<WebNode>(); }
        }

        public Guid Id { get { return Node.Id; } }
        public string Url { get { return Node.Url; } }
        public string ServerRelativeUrl { get { return Node.ServerRelativeUrl; } }

        public string Title
        {
            get { return Node.Title; }
            set { changes.Add(n => n.Title = value); }
        }

        public string MasterUrl
        {
            get { return Node.MasterUrl; }
            set { changes.Add(n => n.MasterUrl = value); }
        }

        public string CustomMasterUrl
        {
            get { return Node.CustomMasterUrl; }
            set { changes.Add(n => n.CustomMasterUrl = value); }
        }

        public Folder RootFolder
        {
            get { return new Folder(Context, () => Node.RootFolder); }
        }

        public ListCollection Lists
        {
            get { return new ListCollection(Context, this); }
        }

        public FieldCollection Fields
        {
            get { return new FieldCollection(Context, () => Node.Fields); }
        }

        public FieldCollection AvailableFields
        {
            get { return Fields; }
        }

        public ContentTypeCollection ContentTypes
        {
            get { return new ContentTypeCollection(Context, () => Node.ContentTypes, () => Node.ContentTypes); }
        }

        public ContentTypeCollection AvailableContentTypes
        {
            get { return ContentTypes; }
        }

        public ListTemplateCollection ListTemplates
        {
            get { return new ListTemplateCollection(Context, ListTemplate.Standard(Context)); }
        }

        public RegionalSettings RegionalSettings
        {
            get { return new RegionalSettings(Context, () => Node); }
        }

        public UserCollection SiteUsers
        {
            get { return new UserCollection(Context, () => Node.Principals.Where(p => !p.IsGroup)); }
        }

        public GroupCollection SiteGroups
        {
            get { return new GroupCollection(Context, Node); }
        }

        public Navigation Navigation
        {
            get { return new Navigation(Context, this); }
        }

        /// <summary>
        /// The web above this one in the farm; null for a top web.
        /// </summary>
        public WebInformation ParentWeb
        {
            get { return new WebInformation(Context, () => FarmStore.FindParent(Node)); }
        }

        internal void AddChange(Action<WebNode> change)
        {
            changes.Add(change);
        }

        public void Update()
        {
            var pending = changes.ToList();
            changes.Clear();
            Context.AddQuery(() => pending.ForEach(change => change(Node)));
        }

        /// <summary>
        /// The list at a URL, or that holds it (a form, view or item of the list).
        /// </summary>
        public List GetList(string strListUrl)
        {
            return new List(Context, () =>
            {
                var list = Node.FindListByUrl(UrlUtility.Normalize(strListUrl.Split('?')[0]));
                if (list == null) throw ServerErrors.NotFound(strListUrl);
                return list;
            });
        }

        public Folder GetFolderByServerRelativeUrl(string serverRelativeUrl)
        {
            return new Folder(Context, () =>
            {
                var folder = Node.FindFolder(serverRelativeUrl);
                if (folder == null) throw ServerErrors.NotFound(serverRelativeUrl);
                return folder;
            });
        }

        public File GetFileByServerRelativeUrl(string serverRelativeUrl)
        {
            return new File(Context, () =>
            {
                var file = Node.FindFile(serverRelativeUrl);
                if (file == null) throw ServerErrors.NotFound(serverRelativeUrl);
                return file;
            });
        }

        /// <summary>
        /// The list item at a URL: a document, a folder, or a list item's display URL (…/DispForm.aspx?ID=n or …/n_.000).
        /// </summary>
        public ListItem GetListItem(string strUrl)
        {
            return new ListItem(Context, () =>
            {
                var found = Node.RootFolder.Find(UrlUtility.Normalize(strUrl.Split('?')[0]));
                var item = (found as FileNode)?.Item ?? (found as FolderNode)?.Item ?? FindItemByUrl(strUrl);
                if (item == null) throw ServerErrors.NotFound(strUrl);
                return item;
            });
        }

        private ItemNode FindItemByUrl(string url)
        {
            var path = UrlUtility.Normalize(url.Split('?')[0]);
            var list = Node.FindListByUrl(path);
            if (list == null) return null;
            var query = url.Contains("?") ? url.Substring(url.IndexOf('?') + 1) : "";
            var id = query.Split('&').Where(p => p.StartsWith("ID=", StringComparison.OrdinalIgnoreCase)).Select(p => p.Substring(3)).FirstOrDefault();
            return list.Items.FirstOrDefault(i => id != null ? i.Id.ToString() == id : string.Equals(i.ServerRelativeUrl, path, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// A gallery of the web: the composed looks gallery (_catalogs/design).
        /// </summary>
        public List GetCatalog(int typeCatalog)
        {
            return new List(Context, () =>
            {
                var catalog = Node.Lists.FirstOrDefault(l => l.TemplateType == typeCatalog);
                if (catalog == null) throw ServerErrors.Argument(string.Format("The gallery {0} does not exist.", typeCatalog));
                return catalog;
            });
        }

        /// <summary>
        /// Applies a composed look: its color palette, font scheme and background image.
        /// </summary>
        public void ApplyTheme(string colorPaletteUrl, string fontSchemeUrl, string backgroundImageUrl, bool shareGenerated)
        {
            Context.AddQuery(() =>
            {
                Node.ThemeUrl = colorPaletteUrl;
                Node.FontSchemeUrl = fontSchemeUrl;
                Node.BackgroundImageUrl = backgroundImageUrl;
            });
        }

        public User EnsureUser(string logonName)
        {
            return new User(Context, () =>
            {
                if (string.IsNullOrWhiteSpace(logonName) || logonName.Any(char.IsWhiteSpace)) throw ServerErrors.PrincipalNotFound(logonName);
                return Node.EnsureUser(logonName);
            });
        }
    }
}

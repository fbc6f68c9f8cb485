// Stand-in for Microsoft.SharePoint.Client (CSOM): a web of the in-memory SharePoint.
using System;
using System.Linq;
using Microsoft.SharePoint.Client.Farm;

namespace Microsoft.SharePoint.Client
{
    public partial class Web : SecurableObject
    {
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
            set { Change<WebNode>(n => n.Title = value); }
        }

        public string MasterUrl
        {
            get { return Node.MasterUrl; }
            set { Change<WebNode>(n => n.MasterUrl = value); }
        }

        public string CustomMasterUrl
        {
            get { return Node.CustomMasterUrl; }
            set { Change<WebNode>(n => n.CustomMasterUrl = value); }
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
            // Gives only this web's own fields, unlike CSOM, which also includes the fields of
            // parent webs.
            get { return Fields; }
        }

        public ContentTypeCollection ContentTypes
        {
            get { return new ContentTypeCollection(Context, () => Node.ContentTypes, () => Node.ContentTypes); }
        }

        public ContentTypeCollection AvailableContentTypes
        {
            // Gives only this web's own content types, unlike CSOM, which also includes those of
            // parent webs.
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

        public void Update()
        {
            QueueChanges();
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
                var path = UrlUtility.Normalize(strUrl.Split('?')[0]);
                var item = (Node.RootFolder.Find(path) as FolderNode)?.Item ?? Node.FindFile(path)?.Item ?? FindItemById(path, strUrl);
                if (item == null) throw ServerErrors.NotFound(strUrl);
                return item;
            });
        }

        private ItemNode FindItemById(string path, string url)
        {
            var list = Node.FindListByUrl(path);
            var query = url.Contains("?") ? url.Substring(url.IndexOf('?') + 1) : "";
            var id = query.Split('&').Where(p => p.StartsWith("ID=", StringComparison.OrdinalIgnoreCase)).Select(p => p.Substring(3)).FirstOrDefault();
            return list == null ? null : list.Items.FirstOrDefault(i => i.Id.ToString() == id);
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
        /// The composed look last applied to the web (ApplyTheme).
        /// </summary>
        public ThemeInfo ThemeInfo
        {
            get { return new ThemeInfo(Context, () => Node); }
        }

        /// <summary>
        /// Applies a composed look: the web keeps its color palette, font scheme and background image (the in-memory
        /// farm draws no pages).
        /// </summary>
        public void ApplyTheme(string colorPaletteUrl, string fontSchemeUrl, string backgroundImageUrl, bool shareGenerated)
        {
            // shareGenerated is ignored here, and no themed files are generated; only the three
            // URLs are kept.
            Context.AddQuery(() => Node.Theme = new[] { colorPaletteUrl, fontSchemeUrl, backgroundImageUrl });
        }

        public User EnsureUser(string logonName)
        {
            return new User(Context, () =>
            {
                // Any non-blank name without whitespace is accepted and made a user, unlike
                // SharePoint, which throws unless the name resolves to an account it knows.
                if (string.IsNullOrWhiteSpace(logonName) || logonName.Any(char.IsWhiteSpace)) throw ServerErrors.PrincipalNotFound(logonName);
                return Node.EnsureUser(logonName);
            });
        }
    }
}

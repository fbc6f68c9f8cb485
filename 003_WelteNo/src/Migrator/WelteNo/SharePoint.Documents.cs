using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using FenmeBex.Activities.Common.HWE2013;
using FenmeBex.Activities.DTO;
using Microsoft.SharePoint.Client;
using WelteNo.Common;
using WelteNo.Common.DocumentLibrary;
using File = Microsoft.SharePoint.Client.File;
using Folder = Microsoft.SharePoint.Client.Folder;
using Web = Microsoft.SharePoint.Client.Web;

namespace WelteNo
{
    /// <summary>
    /// The forms the document, folder and copy actions open a site in, and copying documents between sites.
    /// </summary>
    public partial class SharePoint
    {
        private readonly IDirectActionWF action;
        private string tokenOrLoginPass;

        /// <summary>
        /// The workflow's site for the running action, with a login/password or token container (null: what
        /// SetAuthentication saved). The service principal name is for Kerberos delegation, which the actions web
        /// application does not use.
        /// </summary>
        public SharePoint(string ServicePrincipalName = null, string TokenOrLoginPass = null)
            : this(ActionRequestContext.Action, TokenOrLoginPass, null)
        {
            action = ActionRequestContext.Action;
            tokenOrLoginPass = TokenOrLoginPass;
        }

        /// <summary>
        /// The workflow's site for an action, with the credentials SetAuthentication saved; Connect opens another.
        /// </summary>
        public SharePoint(IDirectActionWF action)
            : this(action, null, null)
        {
            this.action = action;
        }

        /// <summary>
        /// Opens the site that holds a URL with the credentials the workflow saved (the action's
        /// <see cref="ISPWF"/> values, which IDirectActionWF.GetClientContext reads).
        /// </summary>
        public void Connect(string url, ISPWF credentials)
        {
            if (credentials == null) throw new HweException("The action keeps no SharePoint credentials.");
            Url = url;
            Open(action.GetClientContext(url, null));
        }

        /// <summary>
        /// The action's own login/password or token container: a non-empty one opens the site again with it.
        /// </summary>
        public string TokenOrLoginPass
        {
            get { return tokenOrLoginPass; }
            set
            {
                tokenOrLoginPass = value;
                if (!string.IsNullOrWhiteSpace(value)) Open(action.GetClientContext(Url, value));
            }
        }

        /// <summary>
        /// The credentials the site was opened with: the container type of the action's own (LoginPass, SPAccess),
        /// else Workflow (what SetAuthentication saved).
        /// </summary>
        public string AuthorizationType
        {
            get { return string.IsNullOrWhiteSpace(tokenOrLoginPass) ? "Workflow" : HPContainer.Parse(tokenOrLoginPass).Type.ToString(); }
        }

        public Web Web
        {
            get { return web; }
        }

        public ListCollection lists
        {
            get { return web.Lists; }
        }

        public string webUrl
        {
            get { return web.Url; }
        }

        /// <summary>
        /// Whether the action has to stop and wait for a new SharePoint token. The site answers with the credentials
        /// it was opened with (checked here); tokens of this farm do not expire, so no new one is ever awaited.
        /// </summary>
        public async Task<bool> CheckTokenByNewOrAutoAsync(string tokenSharePoint, string tokenSPAutoLogon, string loginPassSharePoint)
        {
            await NewQuery().ExecuteQueryAsync(() => cnt.Load(cnt.Web), "Could not open SharePoint.").ConfigureAwait(false);
            return false;
        }

        /// <summary>
        /// The list item at a URL (a document, a folder or an item's display URL), with its folder.
        /// </summary>
        public async Task<RemoteItem> GetItemByUrl(string url)
        {
            ListItem item = null;
            await NewQuery().ExecuteQueryAsync(() =>
            {
                item = web.GetListItem(url);
                cnt.Load(item);
                cnt.Load(item.Folder);
            }, string.Format("Could not get the item at '{0}'.", url)).ConfigureAwait(false);
            return new RemoteItem(item, item.Folder);
        }

        /// <summary>
        /// Copies (or moves) documents, each opened on its site with the source credentials, into a folder opened
        /// with the target credentials, under documentName where one is given. overwrite: "true" replaces a document
        /// of the same name, "false" fails on it, null keeps both (the copy gets a free name). Answers each source URL
        /// with its copy's URL.
        /// </summary>
        public async Task<Dictionary<string, string>> CopyMove(CopyMode copyMode, string servicePrincipalName, string overwrite, string[] urls, string folderUrl, string documentName, string targetTokenOrLoginPass, string sourceTokenOrLoginPass)
        {
            var result = new Dictionary<string, string>();
            using (var target = Create(folderUrl, targetTokenOrLoginPass))
            {
                var folder = target.GetFolderByAbsoluteUrl(folderUrl, f => f.ServerRelativeUrl);
                foreach (var url in urls)
                {
                    using (var source = Create(url, sourceTokenOrLoginPass))
                    {
                        var file = await source.GetFileByUrlAsync(url, f => f.Name).ConfigureAwait(false);
                        var name = string.IsNullOrEmpty(documentName) ? file.Name : documentName;
                        var targetName = overwrite == null ? FreeName(folder, name) : name;
                        source.CopyFile(file, folder, copyMode == CopyMode.Move, targetName, overwrite == "true");
                        result[url] = target.MakeAbsoluteUrlFromServerRelativeUrl(folder.ServerRelativeUrl.TrimEnd('/') + "/" + targetName);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The name itself where the folder has no file of that name, else name (1).ext, name (2).ext, ...
        /// </summary>
        private static string FreeName(Folder folder, string name)
        {
            var files = folder.Files;
            new RetryableClientQuery(folder.Context).ExecuteQuery(() => folder.Context.Load(files));
            var taken = new HashSet<string>(files.Select(f => f.Name), StringComparer.OrdinalIgnoreCase);
            var candidate = name;
            for (var i = 1; taken.Contains(candidate); i++)
                candidate = string.Format("{0} ({1}){2}", Path.GetFileNameWithoutExtension(name), i, Path.GetExtension(name));
            return candidate;
        }

        private void Open(ClientContext context)
        {
            if (cnt != null) cnt.Dispose();
            cnt = context;
            web = GetWeb();
            rootWeb = GetRootWeb();
        }
    }
}

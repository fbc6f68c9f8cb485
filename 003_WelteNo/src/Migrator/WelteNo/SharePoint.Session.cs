using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using FenmeBex.Activities.Common.HWE2013;
using FenmeBex.Activities.DTO;
using Microsoft.SharePoint.Client;

namespace WelteNo
{
    /// <summary>
    /// Opening a site for an action, and the batch helpers the actions call.
    /// </summary>
    public partial class SharePoint
    {
        /// <summary>
        /// The items the last HandleItemCollectionProcessing found: item id to item URL.
        /// </summary>
        public Dictionary<string, string> _cache_mapDict = new Dictionary<string, string>();

        /// <summary>
        /// The site at a URL (null: the workflow's site) for an action, with a login/password or token container
        /// (null: what SetAuthentication saved).
        /// </summary>
        public SharePoint(IDirectActionWF action, string tokenOrLoginPass, string url)
            : this(action.GetClientContext(url, tokenOrLoginPass))
        {
            Url = url;
        }

        /// <summary>
        /// The URL the site was opened for.
        /// </summary>
        public string Url { get; private set; }

        /// <summary>
        /// Scheme and host of the site, without a trailing slash.
        /// </summary>
        public string SiteRootUri
        {
            get { return GetAuthorityPrefix(); }
        }

        /// <summary>
        /// The site at a URL for the running action.
        /// </summary>
        public static SharePoint Create(string url, string tokenOrLoginPass)
        {
            return new SharePoint(ActionRequestContext.Action, tokenOrLoginPass, url);
        }

        /// <summary>
        /// The site at a URL (or the workflow's site) for the running action, acting with a SharePoint token.
        /// </summary>
        public static SharePoint Create(string url, string tokenSharePoint, bool useToken, bool useWorkflowSite)
        {
            var container = useToken && !string.IsNullOrWhiteSpace(tokenSharePoint)
                ? new HPContainer { Type = ContainerType.Token, Data = tokenSharePoint }.ToBase64()
                : null;
            return Create(useWorkflowSite && string.IsNullOrWhiteSpace(url) ? null : url, container);
        }

        public void Load<T>(T clientObject, params Expression<Func<T, object>>[] retrievals) where T : ClientObject
        {
            cnt.Load(clientObject, retrievals);
        }

        public Task<bool> ExecuteQuery(Action query)
        {
            return NewQuery().ExecuteQueryAsync(query);
        }

        public Task<bool> ExecuteQueryAsync()
        {
            return NewQuery().ExecuteQueryAsync(() => { });
        }

        /// <summary>
        /// The URL with its escapes undone.
        /// </summary>
        public string GetString(string url)
        {
            return Uri.UnescapeDataString(url);
        }

        /// <summary>
        /// The id of a list item from its URL: …?ID=n, or …/n_.000.
        /// </summary>
        public int GetItemId(string url)
        {
            var uri = new Uri(url);
            var id = uri.Query.TrimStart('?').Split('&').Where(p => p.StartsWith("ID=", StringComparison.OrdinalIgnoreCase)).Select(p => p.Substring(3)).FirstOrDefault()
                ?? uri.Segments.Last().Replace("_.000", "");
            int value;
            if (!int.TryParse(id, out value)) throw new HweException(string.Format("The URL '{0}' does not name a list item.", url));
            return value;
        }

        /// <summary>
        /// Creates an item in the list at this site's URL with the values of the action's XML, and gives its id.
        /// </summary>
        public Task HandleNewItemCreation(string specifiedValues, out string id)
        {
            var values = HWEActionsHelper.ValuesFromAction(specifiedValues);
            var list = GetListByUrl(Url);
            ListItem item = null;
            NewQuery().ExecuteQuery(() =>
            {
                item = list.AddItem(new ListItemCreationInformation());
                foreach (var value in values) item[value.Key] = value.Value;
                item.Update();
                cnt.Load(item);
            }, "Could not create the list item.");
            id = item.Id.ToString();
            OnWriteToLog(string.Format("The item {0} has been created in the list '{1}'.", id, list.Title));
            return Task.FromResult(0);
        }

        /// <summary>
        /// Finds the items of the list at this site's URL with a CAML query; _cache_mapDict then maps each item's id
        /// to its URL.
        /// </summary>
        public async Task HandleItemCollectionProcessing(CamlQueryParameter parameter)
        {
            var list = GetListByUrl(Url);
            var query = new CamlQuery { ViewXml = parameter.ViewXml };
            ListItemCollection items = null;
            await NewQuery().ExecuteQueryAsync(() =>
            {
                items = list.GetItems(query);
                cnt.Load(items);
            }, "Could not query the list items.");
            _cache_mapDict = items.ToDictionary(i => i.Id.ToString(), i => MakeAbsoluteUrlFromServerRelativeUrl(ItemUrl(list, i)));
        }

        /// <summary>
        /// A document's own URL; a list item's display form URL.
        /// </summary>
        private static string ItemUrl(List list, ListItem item)
        {
            return list.BaseType == BaseType.DocumentLibrary ? (string)item["FileRef"] : list.DefaultDisplayFormUrl + "?ID=" + item.Id;
        }
    }
}

using System;
using System.Linq;
using FenmeBex.Activities.DTO;
using Microsoft.SharePoint.Client;

namespace FenmeBex.Activities.Common
{
    /// <summary>
    /// SharePoint client helpers the actions share.
    /// </summary>
    public static partial class SpExtensions
    {
        /// <summary>
        /// SharePoint's list view threshold: a view may not touch more items than this.
        /// </summary>
        public const int ListViewThreshold = 5000;

        public static bool IsViewThresholdExceeded(this List list)
        {
            return list.ItemCount > ListViewThreshold;
        }

        /// <summary>
        /// The list item at a URL: a document or folder URL, a display form URL (…?ID=n) or an item URL (…/n_.000).
        /// </summary>
        public static ListItem GetListItemByUrl(this Web web, string url)
        {
            return web.GetListItem(url);
        }

        public static ListItem GetItemByUrl(this Web web, string url)
        {
            return web.GetListItem(url);
        }

        /// <summary>
        /// The list that holds a URL (its own URL, a form or view of it, or one of its items).
        /// </summary>
        public static List GetListByUrl(this Web web, string url)
        {
            return web.GetList(url);
        }

        /// <summary>
        /// Runs the context's pending queries, retrying as RetryableClientQuery does.
        /// </summary>
        public static void ExecuteQueryWithIncrementalRetry(this ClientContext context)
        {
            RetryableClientQuery.ExecuteQuery(context, () => { });
        }

        /// <summary>
        /// The content type with this name or id; null where there is none.
        /// </summary>
        public static ContentType GetByNameOrId(this ContentTypeCollection contentTypes, string nameOrId)
        {
            contentTypes.Context.Load(contentTypes);
            contentTypes.Context.ExecuteQuery();
            return contentTypes.FirstOrDefault(c => string.Equals(c.Name, nameOrId, StringComparison.OrdinalIgnoreCase) || c.StringId == nameOrId);
        }

        /// <summary>
        /// A list by its URL, or else by its title.
        /// </summary>
        public static List GetListByUrlOrTitle(this Web web, string urlOrTitle)
        {
            return urlOrTitle.Contains("/") ? web.GetList(urlOrTitle) : web.Lists.GetByTitle(urlOrTitle);
        }
    }
}

using Microsoft.SharePoint.Client;

namespace WelteNo.Common.Lists
{
    /// <summary>
    /// What a page of a CAML query returned: how many items, and where the next page starts.
    /// </summary>
    internal class GetAllItemsQueryReturned
    {
        private readonly ListItemCollection items;

        public GetAllItemsQueryReturned(ListItemCollection items)
        {
            this.items = items;
        }

        /// <summary>
        /// The paging info of the next page; null when the query has no more items.
        /// </summary>
        public string WriteMoreItemsPageInfo()
        {
            return items.ListItemCollectionPosition == null ? null : items.ListItemCollectionPosition.PagingInfo;
        }

        public string GetSummary()
        {
            return string.Format("{0} item(s) read{1}", items.Count, items.ListItemCollectionPosition == null ? "" : ", more items follow");
        }
    }
}

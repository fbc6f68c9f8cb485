using System;
using System.Collections.Generic;
using System.Linq;
using FenmeBex.Activities.Common;
using Microsoft.SharePoint.Client;

namespace WelteNo.Common.Lists
{
    /// <summary>
    /// Provides methods to work with SharePoint list items (with the CAML requests).
    /// </summary>
    internal partial class CamlGetAllItems : ICamlGetItems, IRecursiveFolder<ListItem>
    {
        /// <summary>
        /// {0} receives PageSize in GetViewXml. RecursiveAll returns files and folders from every
        /// subfolder. FileRef is loaded because DoesItemSatisfyFilter reads it.
        /// </summary>
        protected static readonly string AllItemsViewXml = @"<View Scope='RecursiveAll'>
                                                                <RowLimit Paged='TRUE'>{0}</RowLimit>
                                                                <ViewFields>
                                                                    <FieldRef Name='ID' />
                                                                    <FieldRef Name='FSObjType' />
                                                                    <FieldRef Name='FileRef' />
                                                                    <FieldRef Name='ContentTypeId' />
                                                                </ViewFields>
                                                             </View>";

        /// <summary>
        /// PageSize may not go above this value. It keeps a margin under the 100000 view limit.
        /// </summary>
        protected static readonly int ViewThreshold = 99500; // max acceptable size of a list view = 100000
        protected readonly CamlQuery _query;
        protected readonly List _list;
        protected ListItemCollectionPosition _currentPosition;
        protected ListItemCollection _currentItems;
        protected IEnumerable<ListItem> _items;
        protected string _folderServerRelativeUrl;

        /// <summary>
        /// Constructs a new instance of <see cref="CamlGetAllItems"/>
        /// </summary>
        /// <param name="list"></param>
        public CamlGetAllItems(List list) : this(list, AllItemsViewXml)
        {
        }

        /// <summary>
        /// Default page size, used until PageSize is set.
        /// </summary>
        protected int _rowLimit = 200;

        /// <summary>
        /// Constructs a new instance of <see cref="CamlGetAllItems"/>
        /// </summary>
        /// <param name="list"></param>
        /// <param name="viewXml"></param>
        protected CamlGetAllItems(List list, string viewXml)
        {
            _list = list ?? throw new ArgumentNullException(nameof(list));
            // This view XML still holds the raw {0} placeholder. DownloadNextPage replaces it with
            // GetViewXml before every request.
            _query = new CamlQuery { ViewXml = viewXml };
        }

        /// <summary>
        /// Folder server relative url to get items from.
        /// </summary>
        public string FolderServerRelativeUrl
        {
            get
            {
                return _folderServerRelativeUrl;
            }

            set
            {
                Folder folder = null;

                // The folder is resolved on the server, and its own ServerRelativeUrl is stored
                // rather than the given text. Each assignment costs a round trip.
                var query = new RetryableClientQuery(_list.Context);
                query.ExecuteQuery(
                    () =>
                    {
                        folder = _list.ParentWeb.GetFolderByServerRelativeUrl(value);
                        _list.Context.Load(folder);
                    });

                _folderServerRelativeUrl = folder.ServerRelativeUrl;
            }
        }

        /// <summary>
        /// Gets or sets CAML view xml
        /// </summary>
        public string ViewXml
        {
            get
            {
                return _query.ViewXml;
            }

            protected set
            {
                _query.ViewXml = value;
            }
        }

        /// <summary>
        /// Gets the view xml used to query list items.
        /// </summary>
        /// <param name="list">List object.</param>
        /// <returns>Returns view xml.</returns>
        protected virtual string GetViewXml(List list)
        {
            return string.Format(AllItemsViewXml, PageSize);
        }

        /// <summary>
        /// Gets indication whether list view threshold of the current list was exceeded.
        /// </summary>
        public bool IsListViewThresholdExceeded
        {
            get
            {
                return _list.IsViewThresholdExceeded();
            }
        }

        /// <summary>
        /// Gets indication whether there are more items in the current result.
        /// </summary>
        public bool HasMoreItems
        {
            get
            {
                // Before the first page this reports true, so a loop on HasMoreItems downloads at
                // least once. After that, a null position marks the last page.
                if (!HasStarted)
                {
                    return true;
                }

                return _currentPosition != null;
            }
        }

        /// <summary>
        /// Gets indication whether the query is initialized.
        /// </summary>
        protected bool HasStarted
        {
            get
            {
                // Only DownloadNextPage sets _currentItems. Setting PageInfo does not count as
                // started.
                return _currentItems != null;
            }
        }

        /// <summary>
        /// Gets or sets current paging info (for later continuation).
        /// </summary>
        public string PageInfo
        {
            get
            {
                return _currentPosition?.PagingInfo;
            }

            set
            {
                // A saved PagingInfo resumes from that page. Null starts again from the first
                // page.
                _currentPosition = value == null ? null : new ListItemCollectionPosition { PagingInfo = value };
            }
        }

        /// <summary>
        /// Gets the result item set.
        /// </summary>
        public virtual IEnumerable<ListItem> Items
        {
            get
            {
                return _items ?? throw new InvalidOperationException("You must call DownloadNextPage first.");
            }
        }

        /// <summary>
        /// Downloads the next portion of items
        /// </summary>
        /// <remarks>
        /// Call <see cref="HasMoreItems"/> to check whether there are more items;
        /// then call <see cref="Items"/> to get the result items set.
        /// </remarks>
        public virtual void DownloadNextPage()
        {
            // The view XML is rebuilt on every call, so a PageSize change applies to the next
            // page.
            _query.ViewXml = GetViewXml(_list);
            _query.ListItemCollectionPosition = _currentPosition;

            // When the threshold is exceeded, the query is not scoped to the folder. The whole
            // list is paged, and DoesItemSatisfyFilter keeps only items under the folder.
            if (!IsListViewThresholdExceeded)
            {
                // restricts the max amount of items downloaded by list view threshold
                _query.FolderServerRelativeUrl = FolderServerRelativeUrl;
            }

            ListItemCollection items = null;

            var query = new RetryableClientQuery(_list.Context);
            query.ExecuteQuery(
                () =>
                {
                    items = _list.GetItems(_query);
                    _list.Context.Load(items);
                });

            _currentItems = items;
            // The position is null after the last page, which turns HasMoreItems false.
            _currentPosition = items.ListItemCollectionPosition;
            // Where is deferred. The filter, including IsListViewThresholdExceeded, runs again for
            // each item every time Items is enumerated.
            _items = items.Where(i => DoesItemSatisfyFilter(i));
        }

        /// <summary>
        /// Returns indication whether a list item satisfies a result requirements.
        /// </summary>
        /// <param name="listItem">A list item to check.</param>
        /// <returns></returns>
        protected virtual bool DoesItemSatisfyFilter(ListItem listItem)
        {
            var accepted = true;

            // The trailing slash keeps folder "/Docs/A" from matching "/Docs/AB/x". The folder
            // item "/Docs/A" itself is also rejected, because it lacks the trailing slash.
            if (IsListViewThresholdExceeded && FolderServerRelativeUrl != null)
            {
                // dostigne elementi mogu biti unutar bilo kojeg potfoldera, zato filter
                var folderPath = FolderServerRelativeUrl.TrimEnd('/') + '/';
                if (!(listItem["FileRef"] as string).StartsWith(folderPath, StringComparison.CurrentCultureIgnoreCase))
                {
                    accepted = false;
                }
            }

            return accepted;
        }

        /// <summary>
        /// Gets or sets page size (amount of items to download per request).
        /// </summary>
        public virtual int PageSize
        {
            get
            {
                return _rowLimit;
            }

            set
            {
                // Accepted range is 0 to 99500 inclusive.
                if (value < 0 || value > ViewThreshold)
                {
                    throw new ArgumentOutOfRangeException(nameof(value));
                }

                _rowLimit = value;
            }
        }
    }
}

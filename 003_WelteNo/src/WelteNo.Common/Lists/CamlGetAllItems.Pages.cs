using Microsoft.SharePoint.Client;

namespace WelteNo.Common.Lists
{
    /// <summary>
    /// The items of a folder given by its URL, one query a page: the caller runs each query and keeps its paging info.
    /// </summary>
    internal partial class CamlGetAllItems
    {
        private string _scope = "";

        /// <summary>
        /// The files and folders directly in the folder at a server-relative URL.
        /// </summary>
        public CamlGetAllItems(string folderServerRelativeUrl)
        {
            _query = new CamlQuery();
            _folderServerRelativeUrl = folderServerRelativeUrl;
        }

        /// <summary>
        /// Items a page.
        /// </summary>
        public int RowLimit
        {
            get { return _rowLimit; }
            set { _rowLimit = value; }
        }

        /// <summary>
        /// Reads the files at any depth below the folder, without the folders.
        /// </summary>
        public void SetRecursiveFileScopeOnly()
        {
            _scope = " Scope='Recursive'";
        }

        /// <summary>
        /// The query of the page that the paging info of the page before names; the first page for null.
        /// </summary>
        public CamlQuery GetQueryUsingPageInfo(string pageInfo)
        {
            _query.ViewXml = string.Format("<View{0}><RowLimit Paged='TRUE'>{1}</RowLimit></View>", _scope, RowLimit);
            _query.FolderServerRelativeUrl = _folderServerRelativeUrl;
            _query.ListItemCollectionPosition = pageInfo == null ? null : new ListItemCollectionPosition { PagingInfo = pageInfo };
            return _query;
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace WelteNo.Common.Lists
{
    /// <summary>
    /// The folders below a folder of a list, at any depth, read page by page with <see cref="CamlGetAllFolders"/>.
    /// </summary>
    internal class CamlFolderQuery
    {
        /// <summary>
        /// The server-relative URL of the folder last read.
        /// </summary>
        public string FolderServerRelativeUrl { get; private set; }

        /// <summary>
        /// The folder items below the folder at a server-relative URL of the web.
        /// </summary>
        public IEnumerable<T> Get<T>(Web web, string folderServerRelativeUrl) where T : ListItem
        {
            var folders = new CamlGetAllFolders(web.GetList(folderServerRelativeUrl)) { FolderServerRelativeUrl = folderServerRelativeUrl };
            var items = new List<T>();
            while (folders.HasMoreItems)
            {
                folders.DownloadNextPage();
                items.AddRange(folders.Items.Cast<T>());
            }
            FolderServerRelativeUrl = folders.FolderServerRelativeUrl;
            return items;
        }

        /// <summary>
        /// The folder the query last read (its server-relative URL): the root that the items' paths start from.
        /// </summary>
        public override string ToString()
        {
            return FolderServerRelativeUrl;
        }
    }
}

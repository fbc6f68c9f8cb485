using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace WelteNo.Common.Lists
{
    /// <summary>
    /// Provides methods to work with SharePoint list items.
    /// </summary>
    internal class CamlGetAllFolders : CamlGetAllItems
    {
        /// <summary>
        /// RecursiveAll includes folders inside subfolders, and FSObjType = 1 keeps only folders.
        /// {0} is the page size, filled in by GetViewXml. FSObjType is listed in ViewFields so that
        /// DoesItemSatisfyFilter can read it.
        /// </summary>
        protected static readonly string FoldersViewXml = @"<View Scope='RecursiveAll'>
                                                                <Query>
                                                                    <Where>
                                                                        <Eq>
                                                                            <FieldRef Name='FSObjType' />
                                                                            <Value Type='Integer'>1</Value>
                                                                        </Eq>
                                                                    </Where>
                                                                </Query>
                                                                <RowLimit Paged='TRUE'>{0}</RowLimit>
                                                                <ViewFields>
                                                                    <FieldRef Name='FileRef' />
                                                                    <FieldRef Name='FSObjType' />
                                                                    <FieldRef Name='ContentTypeId' />
                                                                </ViewFields>
                                                            </View>";

        /// <summary>
        /// Constructs a new instance of <see cref="CamlGetAllFolders"/>.
        /// </summary>
        /// <param name="list">The list to get all folders from.</param>
        public CamlGetAllFolders(List list) : base(list)
        {
        }

        /// <summary>
        /// Gets the view xml used to query list items.
        /// </summary>
        /// <param name="list">List object.</param>
        /// <returns>Returns view xml.</returns>
        protected override string GetViewXml(List list)
        {
            // Once the list view threshold is exceeded, the server-side FSObjType filter is
            // dropped and all items are paged in. Folders are then picked out client-side by
            // DoesItemSatisfyFilter.
            var viewXml = IsListViewThresholdExceeded ? AllItemsViewXml : FoldersViewXml;
            // Both view strings get the page size through {0}. For example, a PageSize of 500
            // gives <RowLimit Paged='TRUE'>500</RowLimit>.
            viewXml = string.Format(viewXml, PageSize);
            return viewXml;
        }

        /// <summary>
        /// Returns indication whether an item is a real folder.
        /// </summary>
        /// <param name="listItem">An item to check.</param>
        /// <returns>Returns <c>true</c> if the item is a real folder; otherwise, <c>false</c>.</returns>
        protected override bool DoesItemSatisfyFilter(ListItem listItem)
        {
            // The base filter must pass first, and the folder check only narrows it further.
            if (!base.DoesItemSatisfyFilter(listItem))
            {
                return false;
            }

            // This check is what removes files when AllItemsViewXml was used. FSObjType is
            // compared as a string against FSObjectType.Folder.
            var fileSystemItemType = (string)listItem["FSObjType"];
            var isFolder = fileSystemItemType == FSObjectType.Folder;
            return isFolder;
        }
    }
}

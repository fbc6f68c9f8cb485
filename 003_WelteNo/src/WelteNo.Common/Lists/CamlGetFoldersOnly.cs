/*
 * Builds the paged CAML view that lists only folders, and filters the items that come back. Below
 * the threshold, the view's Where clause keeps only items with FSObjType 1 on the server. When
 * IsListViewThresholdExceeded is set, GetViewXml returns a query-free 'RecursiveAll' view instead.
 * DoesItemSatisfyFilter then does the folder check itself and restricts the results to direct
 * children of WorkingFolderServerRelativeUrl.
 */
using Microsoft.SharePoint.Client;

namespace WelteNo.Common.Lists
{
    internal class CamlGetFoldersOnly : CamlGetAllItems
    {
        /// <summary>
        /// Combines the non-recursive 'All' scope with a server-side FSObjType = 1 condition, so
        /// files never come back in this mode.
        /// </summary>
        protected static readonly string FoldersOnlyViewXml = @"<View Scope='All'>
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
                                                                    <FieldRef Name='ID' />
                                                                    <FieldRef Name='FSObjType' />
                                                                    <FieldRef Name='FileRef' />
                                                                    <FieldRef Name='FileDirRef' />
                                                                    <FieldRef Name='ContentTypeId' />
                                                                </ViewFields>
                                                             </View>";

        /// <summary>
        /// The same query-free recursive view as in the files-and-folders class. Past the threshold
        /// it returns files and folders at every depth, and the filter must narrow them down.
        /// </summary>
        protected static readonly string FilesAndFoldersThresholdViewXml = @"<View Scope='RecursiveAll'>
                                                                <RowLimit Paged='TRUE'>{0}</RowLimit>
                                                                <ViewFields>
                                                                    <FieldRef Name='ID' />
                                                                    <FieldRef Name='FSObjType' />
                                                                    <FieldRef Name='FileRef' />
                                                                    <FieldRef Name='FileDirRef' />
                                                                    <FieldRef Name='ContentTypeId' />
                                                                </ViewFields>
                                                             </View>";

        public CamlGetFoldersOnly(List list)
            : base(list)
        {
        }

        protected override bool DoesItemSatisfyFilter(ListItem listItem)
        {
            // The base filter rules run first and can reject an item before any folder check is
            // made.
            if (!base.DoesItemSatisfyFilter(listItem))
                return false;

            //When list is big we can inspect only those items which the are the root folder's children.
            if (IsListViewThresholdExceeded)
            {
                // Drops files, whose FSObjType text is '0', and leaves folders ('1').
                if ((string) listItem["FSObjType"] != FSObjectType.Folder)
                    return false;

                // Only folders whose parent is the working folder survive: for '/s/Docs', the
                // folder '/s/Docs/Sub' is kept and '/s/Docs/Sub/Inner' is not.
                if ((string) listItem["FileDirRef"] != WorkingFolderServerRelativeUrl)
                    return false;
            }

            return true;
        }

        public string WorkingFolderServerRelativeUrl
        {
            get
            {
                // Falls back to the list's root folder path when no folder URL is set.
                if (!string.IsNullOrEmpty(FolderServerRelativeUrl))
                    return FolderServerRelativeUrl;

                return _list.RootFolder.ServerRelativeUrl;
            }
        }

        protected override string GetViewXml(List list)
        {
            // Uses the threshold view when needed; in both cases PageSize fills {0}.
            if (IsListViewThresholdExceeded)
                return string.Format(FilesAndFoldersThresholdViewXml, PageSize);

            return string.Format(FoldersOnlyViewXml, PageSize);
        }
    }
}

/*
 * Builds the paged CAML view that lists only files, and filters the items that come back. Normally
 * the 'FilesOnly' scope has the server drop folders. When IsListViewThresholdExceeded is set,
 * GetViewXml switches to a query-free 'RecursiveAll' view, and DoesItemSatisfyFilter must then
 * remove folders and anything that is not directly inside the working folder.
 */
using Microsoft.SharePoint.Client;

namespace WelteNo.Common.Lists
{
    internal class CamlGetFilesOnly : CamlGetAllItems
    {
        /// <summary>
        /// The 'FilesOnly' scope returns only the files directly in the queried folder: no folders
        /// and no subfolder contents.
        /// </summary>
        protected static readonly string FilesOnlyViewXml = @"<View Scope='FilesOnly'>
                                                                <RowLimit Paged='TRUE'>{0}</RowLimit>
                                                                <ViewFields>
                                                                    <FieldRef Name='ID' />
                                                                    <FieldRef Name='FSObjType' />
                                                                    <FieldRef Name='FileRef' />
                                                                    <FieldRef Name='FileDirRef' />
                                                                    <FieldRef Name='ContentTypeId' />
                                                                </ViewFields>
                                                             </View>";

        protected static readonly string FilesOnlyThresholdViewXml = @"<View Scope='RecursiveAll'>
                                                                <RowLimit Paged='TRUE'>{0}</RowLimit>
                                                                <ViewFields>
                                                                    <FieldRef Name='ID' />
                                                                    <FieldRef Name='FSObjType' />
                                                                    <FieldRef Name='FileRef' />
                                                                    <FieldRef Name='FileDirRef' />
                                                                    <FieldRef Name='ContentTypeId' />
                                                                </ViewFields>
                                                             </View>";

        public CamlGetFilesOnly(List list)
            : base(list)
        {
        }

        protected override bool DoesItemSatisfyFilter(ListItem listItem)
        {
            if (!base.DoesItemSatisfyFilter(listItem))
                return false;

            //When list is big we can inspect only those items which the are the root folder's children.
            if (IsListViewThresholdExceeded)
            {
                // FSObjType is read as a string and compared with FSObjectType.File ('0'). Folders
                // ('1') are dropped here because the recursive view returns both kinds of item.
                if ((string) listItem["FSObjType"] != FSObjectType.File)
                    return false;

                // Keeps only direct children: with working folder '/s/Docs', '/s/Docs/a.txt'
                // passes, while '/s/Docs/Sub/b.txt' has FileDirRef '/s/Docs/Sub' and fails.
                if ((string) listItem["FileDirRef"] != WorkingFolderServerRelativeUrl)
                    return false;
            }

            return true;
        }

        public string WorkingFolderServerRelativeUrl
        {
            get
            {
                // A null or empty FolderServerRelativeUrl makes the list's root folder the working
                // folder.
                if (!string.IsNullOrEmpty(FolderServerRelativeUrl))
                    return FolderServerRelativeUrl;

                return _list.RootFolder.ServerRelativeUrl;
            }
        }

        protected override string GetViewXml(List list)
        {
            // Whichever view is chosen, PageSize fills its RowLimit placeholder.
            if (IsListViewThresholdExceeded)
                return string.Format(FilesOnlyThresholdViewXml, PageSize);

            return string.Format(FilesOnlyViewXml, PageSize);
        }
    }
}

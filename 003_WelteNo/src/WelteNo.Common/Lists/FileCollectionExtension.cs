using FenmeBex.Activities.Common;
using Microsoft.SharePoint.Client;

namespace WelteNo.Common.Lists
{
    /// <summary>
    /// Reading the files of a folder as list items.
    /// </summary>
    internal static class FileCollectionExtension
    {
        /// <summary>
        /// The items a query reads from the list that holds its folder (the folder of the files).
        /// </summary>
        public static ListItemCollection GetAll(this FileCollection files, ClientContext context, CamlQuery query)
        {
            ListItemCollection items = null;
            new RetryableClientQuery(context).ExecuteQuery(() =>
            {
                items = context.Web.GetList(query.FolderServerRelativeUrl).GetItems(query);
                context.Load(items);
            });
            return items;
        }
    }
}

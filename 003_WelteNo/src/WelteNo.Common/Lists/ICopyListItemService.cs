using System.Threading.Tasks;
using Microsoft.SharePoint.Client;

namespace WelteNo.Common.Lists
{
    /// <summary>
    /// Copies list items (documents, folders, items) with their values from a source folder into a target folder.
    /// </summary>
    internal interface ICopyListItemService
    {
        Task<ListItem> CopyAsync(ListItem listItem);

        Task<ListItem> CopyAsync(ListItem listItem, string newItemName);
    }
}

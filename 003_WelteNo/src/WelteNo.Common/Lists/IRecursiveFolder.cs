using System.Collections.Generic;

namespace WelteNo.Common.Lists
{
    /// <summary>
    /// Reads the items of a folder page by page.
    /// </summary>
    internal interface IRecursiveFolder<TItem>
    {
        int PageSize { get; }
        bool HasMoreItems { get; }
        string PageInfo { get; }
        IEnumerable<TItem> Items { get; }
        void DownloadNextPage();
    }
}

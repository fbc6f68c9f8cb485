namespace WelteNo.Common.Lists
{
    /// <summary>
    /// Reads the items of a list folder with CAML.
    /// </summary>
    internal interface ICamlGetItems
    {
        string FolderServerRelativeUrl { get; set; }
        bool IsListViewThresholdExceeded { get; }
    }
}

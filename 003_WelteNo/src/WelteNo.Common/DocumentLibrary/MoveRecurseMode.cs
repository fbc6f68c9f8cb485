namespace WelteNo.Common.DocumentLibrary
{
    /// <summary>
    /// What CopyListItemService.CopyItem copies of an item.
    /// </summary>
    public enum MoveRecurseMode
    {
        /// <summary>
        /// The item itself (a document, or a folder without its content).
        /// </summary>
        File
    }
}

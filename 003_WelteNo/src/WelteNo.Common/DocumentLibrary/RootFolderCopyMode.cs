namespace WelteNo.Common.DocumentLibrary
{
    /// <summary>
    /// What a folder copy takes from the source folder.
    /// </summary>
    public enum RootFolderCopyMode
    {
        /// <summary>
        /// The folder and its documents (their folders are made on the way); a move removes the whole folder.
        /// </summary>
        RootFolderAndAllDocuments,

        /// <summary>
        /// The folder and every item in it, empty folders included; a move removes the folders after the documents.
        /// </summary>
        RootFolderAndAllItems
    }
}

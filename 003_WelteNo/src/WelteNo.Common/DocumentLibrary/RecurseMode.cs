namespace WelteNo.Common.DocumentLibrary
{
    /// <summary>
    /// How deep a folder copy goes.
    /// </summary>
    public enum RecurseMode
    {
        /// <summary>
        /// The folder with all its sub folders.
        /// </summary>
        AllLevels,

        /// <summary>
        /// Part of the tree: a move then leaves the source folders in place.
        /// </summary>
        SomeLevels,

        /// <summary>
        /// For the FTP folder copies, whose Recursive input is 1 for yes: the subfolders too.
        /// </summary>
        Yes = 1
    }
}

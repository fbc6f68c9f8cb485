namespace WelteNo.Common.DocumentLibrary
{
    /// <summary>
    /// What a copy does where the target already has a document of the same name.
    /// </summary>
    public enum OverwriteMode
    {
        /// <summary>
        /// The copy replaces the document.
        /// </summary>
        Overwrite,

        /// <summary>
        /// The copy fails, and the document stays.
        /// </summary>
        DoNotOverwrite,

        /// <summary>
        /// Both are kept: the copy gets a free name (name (1).ext, name (2).ext, ...).
        /// </summary>
        Rename
    }
}

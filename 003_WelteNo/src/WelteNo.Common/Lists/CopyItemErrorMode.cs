namespace WelteNo.Common.Lists
{
    /// <summary>
    /// What a copy of many items does when one item cannot be copied.
    /// </summary>
    public enum CopyItemErrorMode
    {
        /// <summary>
        /// The copy stops with the error.
        /// </summary>
        ThrowException,

        /// <summary>
        /// The item is logged and skipped.
        /// </summary>
        SkipDocumentWithErrors
    }
}

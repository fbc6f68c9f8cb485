namespace HWEActions.Properties
{
    /// <summary>
    /// The messages of the Word document actions; {0} is the content control's name.
    /// </summary>
    internal static class Resources
    {
        internal static string DocumentWithoutBodyContent
        {
            get { return "The document has no body, so the content control '{0}' cannot be found."; }
        }

        internal static string ContentControlNotFound
        {
            get { return "The picture content control '{0}' was not found in the document."; }
        }
    }
}

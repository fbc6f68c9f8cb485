using DocumentFormat.OpenXml.Packaging;

namespace WelteNo.Common.Office
{
    /// <summary>
    /// Makes the converter that turns HTML into the paragraphs of a Word document.
    /// </summary>
    public static class HtmlToWordFactory
    {
        /// <summary>
        /// A converter for the document's main part; its pictures are read from the site (or the web).
        /// </summary>
        public static HtmlToWordConverter Create(global::WelteNo.SharePoint sharePoint, MainDocumentPart mainDocumentPart)
        {
            return new HtmlToWordConverter(sharePoint, mainDocumentPart);
        }
    }
}

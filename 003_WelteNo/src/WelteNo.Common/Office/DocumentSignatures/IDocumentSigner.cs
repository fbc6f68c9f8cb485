using System.IO;
using System.Threading.Tasks;

namespace WelteNo.Common.Office.DocumentSignatures
{
    /// <summary>
    /// Puts a signature image on pages of a document.
    /// </summary>
    public interface IDocumentSigner
    {
        /// <summary>
        /// Puts the image at a URL (of SharePoint or the web) on the pages from startPage to endPage (1-based; 0
        /// for the last) whose number is a multiple of pageInterval, at the position moved by the indents (points),
        /// at scale percent of its size.
        /// </summary>
        void SignDocument(string imageUrl, Position position, double leftIndent, double topIndent, int scale, int pageInterval, int startPage, int endPage, global::WelteNo.SharePoint sharePoint);

        /// <summary>
        /// The signed document.
        /// </summary>
        Task<Stream> GetResultDocumentAsync();
    }
}

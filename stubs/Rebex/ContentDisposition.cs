// Stand-in for Rebex.Mime.Headers.ContentDisposition (Rebex is paid and not to be used): the Content-Disposition of a
// part, over MimeKit's.
namespace Rebex.Mime.Headers
{
    public class ContentDisposition
    {
        private readonly MimeKit.ContentDisposition disposition;

        internal ContentDisposition(MimeKit.ContentDisposition disposition)
        {
            this.disposition = disposition;
        }

        public bool Inline
        {
            get { return !disposition.IsAttachment; }
        }

        public string FileName
        {
            get { return disposition.FileName; }
        }
    }
}

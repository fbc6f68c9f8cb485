// Stand-in for Rebex.Mime.MimeHeader (Rebex is paid and not to be used): one header of a message, over MimeKit's
// Header.
using MimeKit;

namespace Rebex.Mime
{
    public class MimeHeader
    {
        private readonly Header header;

        internal MimeHeader(Header header)
        {
            this.header = header;
        }

        /// <summary>
        /// "Name: value".
        /// </summary>
        public override string ToString()
        {
            return header.Field + ": " + header.Value;
        }
    }
}

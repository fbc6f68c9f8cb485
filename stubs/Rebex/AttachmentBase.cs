// Stand-in for Rebex.Mail.AttachmentBase (Rebex is paid and not to be used): a MIME part of a message that is not
// its body, over MimeKit's MimeEntity.
using System.IO;
using MimeKit;
using ContentDisposition = Rebex.Mime.Headers.ContentDisposition;
using ContentId = Rebex.Mime.Headers.ContentId;
using ContentType = Rebex.Mime.Headers.ContentType;

namespace Rebex.Mail
{
    public abstract class AttachmentBase
    {
        protected AttachmentBase(MimeEntity part)
        {
            Part = part;
        }

        internal MimeEntity Part { get; private set; }

        public ContentDisposition ContentDisposition
        {
            get { return Part.ContentDisposition == null ? null : new ContentDisposition(Part.ContentDisposition); }
        }

        public ContentType ContentType
        {
            get { return Part.ContentType == null ? null : new ContentType(Part.ContentType); }
        }

        public ContentId ContentId
        {
            get { return Part.ContentId == null ? null : new ContentId(Part.ContentId); }
        }

        public string MediaType
        {
            get { return Part.ContentType.MimeType.ToLowerInvariant(); }
        }

        /// <summary>
        /// The decoded content; an attached message as MIME.
        /// </summary>
        public Stream GetContentStream()
        {
            var stream = new MemoryStream();
            var message = Part as MessagePart;
            if (message != null)
                message.Message.WriteTo(stream);
            else
                ((MimePart)Part).Content.DecodeTo(stream);
            stream.Position = 0;
            return stream;
        }
    }
}

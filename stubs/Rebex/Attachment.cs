// Stand-in for Rebex.Mail.Attachment (Rebex is paid and not to be used): an attached file or message.
using MimeKit;

namespace Rebex.Mail
{
    public class Attachment : AttachmentBase
    {
        internal Attachment(MimeEntity part) : base(part)
        {
        }

        public string FileName
        {
            get
            {
                var file = Part as MimePart;
                return file != null ? file.FileName : Part.ContentDisposition?.FileName;
            }
        }

        /// <summary>
        /// The attached message, when the attachment is one (message/rfc822); else null.
        /// </summary>
        public MailMessage ContentMessage
        {
            get
            {
                var message = Part as MessagePart;
                return message == null ? null : new MailMessage(message.Message);
            }
        }
    }
}

// Stand-in for Rebex.Mail.MailMessage (Rebex is paid and not to be used): an e-mail message read from and written to
// MIME, handing on to MimeKit's MimeMessage.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MimeKit;
using Rebex.Mime;
using Rebex.Mime.Headers;

namespace Rebex.Mail
{
    public class MailMessage
    {
        private MimeMessage message = new MimeMessage();

        internal MailMessage(MimeMessage message)
        {
            this.message = message;
        }

        public MailMessage()
        {
        }

        /// <summary>
        /// MimeKit keeps every header as it was read, so the options change nothing.
        /// </summary>
        public MimeOptions Options { get; set; }

        public void Load(Stream stream)
        {
            message = MimeMessage.Load(stream);
        }

        public void Save(Stream stream)
        {
            message.WriteTo(stream);
        }

        public bool HasBodyHtml
        {
            get { return message.HtmlBody != null; }
        }

        public string BodyHtml
        {
            get { return message.HtmlBody; }
        }

        public bool HasBodyText
        {
            get { return message.TextBody != null; }
        }

        public string BodyText
        {
            get { return message.TextBody; }
        }

        public string Subject
        {
            // Subject can only be read here, unlike Rebex's MailMessage, where it can also be set.
            get { return message.Subject; }
        }

        public IList<MimeHeader> Headers
        {
            // A new list is built on each read, so adding to or removing from it leaves the
            // message unchanged, unlike Rebex's header collection, which edits the message.
            get { return message.Headers.Select(h => new MimeHeader(h)).ToList(); }
        }

        public IList<MailAddress> From
        {
            get { return Addresses(message.From); }
        }

        public IList<MailAddress> To
        {
            get { return Addresses(message.To); }
        }

        public IList<MailAddress> CC
        {
            get { return Addresses(message.Cc); }
        }

        public IList<MailAddress> Bcc
        {
            get { return Addresses(message.Bcc); }
        }

        public IList<MailAddress> ReplyTo
        {
            get { return Addresses(message.ReplyTo); }
        }

        /// <summary>
        /// From the Importance header, else X-Priority, else Priority.
        /// </summary>
        public MailPriority Priority
        {
            get
            {
                if (message.Headers.Contains(HeaderId.Importance))
                    return message.Importance == MessageImportance.High ? MailPriority.High : message.Importance == MessageImportance.Low ? MailPriority.Low : MailPriority.Normal;
                if (message.Headers.Contains(HeaderId.XPriority))
                    return message.XPriority < XMessagePriority.Normal ? MailPriority.High : message.XPriority > XMessagePriority.Normal ? MailPriority.Low : MailPriority.Normal;
                return message.Priority == MessagePriority.Urgent ? MailPriority.High : message.Priority == MessagePriority.NonUrgent ? MailPriority.Low : MailPriority.Normal;
            }
        }

        public MailDateTime Date
        {
            get { return message.Headers.Contains(HeaderId.Date) ? new MailDateTime(message.Date) : null; }
        }

        /// <summary>
        /// The parts that are not the message's text or HTML body nor the resources the HTML body links to.
        /// </summary>
        public IList<Attachment> Attachments
        {
            get
            {
                var resources = RelatedParts().ToList();
                return message.BodyParts
                    .Where(p => p is MessagePart || (p != message.Body && !resources.Contains(p) && !IsBody(p)))
                    .Select(p => new Attachment(p))
                    .ToList();
            }
        }

        /// <summary>
        /// The parts of multipart/related bodies that the HTML refers to by Content-ID.
        /// </summary>
        public IList<LinkedResource> Resources
        {
            get { return RelatedParts().Select(p => new LinkedResource(p)).ToList(); }
        }

        private IEnumerable<MimeEntity> RelatedParts()
        {
            return message.BodyParts.Where(p => p.ContentId != null && Related(p) && !IsBody(p));
        }

        private bool Related(MimeEntity part)
        {
            var iter = new MimeIterator(message);
            while (iter.MoveNext())
            {
                if (iter.Current == part)
                    return iter.Parent is MultipartRelated;
            }
            return false;
        }

        private bool IsBody(MimeEntity part)
        {
            var text = part as TextPart;
            return text != null && !part.IsAttachment && (text.IsHtml || text.IsPlain) && text.FileName == null;
        }

        private static IList<MailAddress> Addresses(InternetAddressList list)
        {
            return list.Mailboxes.Select(m => new MailAddress(m)).ToList();
        }
    }
}

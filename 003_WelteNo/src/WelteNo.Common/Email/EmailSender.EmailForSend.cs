/*
 * Holds one outgoing message between InternalSendEmail and SendEmail. The constructor parses every
 * address string into a MailAddress, so a malformed sender or recipient throws FormatException
 * here, before any SMTP connection opens. SendEmail counts the recipient lists and picks the
 * delivery mode. CreateMessage reads the remaining properties for each MailMessage it builds.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Net.Mail;

namespace WelteNo.Common.Email
{
    public partial class EmailSender
    {
        /// <summary>
        /// A message to send, with the SMTP server and login to send it through.
        /// </summary>
        public class EmailForSend
        {
            internal EmailForSend(SmtpOptionsStoreProperty smtpSettings, NetworkCredential credentials, string from, IEnumerable<string> to,
                IEnumerable<string> cc, IEnumerable<string> bcc, string subject, string body, AttachmentForEmail[] attachments, NameValueCollection headers)
            {
                SmtpSettings = smtpSettings;
                Credentials = credentials;
                // The sender's address is also the key that ExpandMacros passes for the sender
                // macros.
                From = new MailAddress(from);
                To = Addresses(to);
                Cc = Addresses(cc);
                Bcc = Addresses(bcc);
                Subject = subject;
                Body = body;
                // Bodies start as HTML; IsBodyHtml stays settable, so a later step can change it
                // before CreateMessage copies it.
                IsBodyHtml = true;
                // A null array becomes an empty one, so CreateMessage can loop over the
                // attachments with no null check.
                Attachments = attachments ?? new AttachmentForEmail[0];
                Headers = headers;
            }

            internal SmtpOptionsStoreProperty SmtpSettings { get; private set; }
            public NetworkCredential Credentials { get; private set; }
            public MailAddress From { get; private set; }
            public List<MailAddress> To { get; private set; }
            public List<MailAddress> Cc { get; private set; }
            public List<MailAddress> Bcc { get; private set; }
            public string Subject { get; set; }
            public string Body { get; set; }
            public bool IsBodyHtml { get; set; }
            public MailPriority Priority { get; set; }
            public AttachmentForEmail[] Attachments { get; private set; }
            public NameValueCollection Headers { get; private set; }
            public MailContentType MailContentType { get; set; }
            /// <summary>
            /// InternalSendEmail only creates MacroExpander when this is true; ExpandMacros itself
            /// checks only MacroExpander.
            /// </summary>
            public bool AreMacrosExpanded { get; set; }

            /// <summary>
            /// Expands the macros of each message sent, where AreMacrosExpanded.
            /// </summary>
            public EmailMacroExpander MacroExpander { get; set; }

            private static List<MailAddress> Addresses(IEnumerable<string> addresses)
            {
                return (addresses ?? Enumerable.Empty<string>()).Select(a => new MailAddress(a)).ToList();
            }
        }
    }
}

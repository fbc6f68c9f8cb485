/*
 * Sends workflow e-mail over SMTP from settings stored as strings. InternalSendEmail decodes the
 * SMTP and delivery options, builds an EmailForSend, adds a macro expander and plain-text
 * conversion where the options ask, then calls SendEmail. SendEmail opens one SmtpClient and sends
 * either one message to everyone or one message to each recipient. CreateMessage builds each of
 * those messages and expands macros against that message's To list. The credentials field is state
 * shared across calls: LoginToEmail must run before InternalSendEmail, or the mail goes out
 * without a login.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using FenmeBex.Activities.Common;
using Microsoft.SharePoint.Client;

namespace WelteNo.Common.Email
{
    /// <summary>
    /// Sends the e-mail of the send actions through the SMTP server that SetSmtpServerOptions saved, with the
    /// custom headers of AddCustomHeadersToEmail, as SetEmailDeliveryOptions asks (one message for all, or one for
    /// each recipient), logged in with the SMTP login of SetAuthentication.
    /// </summary>
    public partial class EmailSender : ICanWriteToLog
    {
        #region Fields

        private readonly Web web;
        private readonly string smtpOptions;
        private readonly string emailDeliveryOptions;
        private readonly string headers;
        private readonly string loginPassEmail;
        /// <summary>
        /// Stays null until LoginToEmail finds a saved login; SmtpClient then sends without
        /// authenticating.
        /// </summary>
        private NetworkCredential credentials;

        #endregion

        #region Constructors

        public EmailSender(Web web, string webUrl, string tokenSharePoint, string loginPassSharePoint, string tokenSPAutoLogon,
            string smtpOptions, string emailDeliveryOptions, string headers, string loginPassEmail)
        {
            this.web = web;
            this.smtpOptions = smtpOptions;
            this.emailDeliveryOptions = emailDeliveryOptions;
            this.headers = headers;
            this.loginPassEmail = loginPassEmail;
        }

        #endregion

        #region Events

        public event EventHandler<WriteToLogEventArgs> WriteToLog;
        public event EventHandler<WriteToLogEventArgs> WriteToServerLog;

        #endregion

        #region Public methods

        public MailAddress CreateMailAddress(string address)
        {
            return new MailAddress(address.Trim());
        }

        /// <summary>
        /// Takes the SMTP login and password that SetAuthentication saved; none: the server is used without login.
        /// </summary>
        public void LoginToEmail()
        {
            if (string.IsNullOrWhiteSpace(loginPassEmail))
            {
                OnWriteToServerLog("No e-mail login and password have been specified.");
                return;
            }

            credentials = CredentialHelper.GetToken(loginPassEmail);
            OnWriteToServerLog("E-mail login and password have been obtained.");
        }

        /// <summary>
        /// Sends the message; priority is a System.Net.Mail.MailPriority (0 normal, 1 low, 2 high).
        /// </summary>
        public void InternalSendEmail(string messageSubject, MailAddress from, List<MailAddress> to, List<MailAddress> cc, List<MailAddress> bcc,
            string subject, string body, int priority, params AttachmentForEmail[] attachments)
        {
            var smtp = EmailStorePropertiesDecoder.DecodeSmtpOptions(smtpOptions);
            var delivery = EmailStorePropertiesDecoder.DecodeDeliveryOptions(emailDeliveryOptions);
            var email = new EmailForSend(smtp, credentials, from.ToString(), to.Select(a => a.ToString()), cc.Select(a => a.ToString()), bcc.Select(a => a.ToString()),
                subject, body, attachments, EmailHelper.ParseHeaders(headers))
            {
                // PassThru makes SendEmail send a separate message to each recipient.
                MailContentType = delivery.IsSendPersonalEmail ? MailContentType.PassThru : MailContentType.Wrapper,
                AreMacrosExpanded = delivery.IsExpandMacros,
                Priority = (MailPriority)priority
            };

            if (email.AreMacrosExpanded)
            {
                // The expander needs the web's ClientContext to look users up; without it,
                // ExpandMacros returns the text unchanged.
                email.MacroExpander = CreateMacroExpander((ClientContext)web.Context);
            }

            if (smtp.ConvertToPlainText)
            {
                // Runs before SendEmail, so every message built afterwards reads whatever the
                // converter leaves in email.
                EmailTextConverter.Convert(email);
            }

            SendEmail(email);
            OnWriteToLog(string.Format("The e-mail message {0} has been sent.", messageSubject));
        }

        /// <summary>
        /// Sends one message to all recipients (Wrapper), or one to each recipient alone (PassThru).
        /// </summary>
        public static void SendEmail(EmailForSend email)
        {
            // The total spans all three lists, so a message with only Bcc recipients is allowed;
            // zero recipients throw before any connection opens.
            if (email.To.Count + email.Cc.Count + email.Bcc.Count == 0)
            {
                throw new ParameterException("The e-mail message has no recipients.");
            }

            string host;
            int port;
            // When the setting does not parse as an address with a port, the whole string is taken
            // as the host on port 25.
            if (!EmailHelper.TryParseServerAddress(email.SmtpSettings.SmtpServer, out host, out port))
            {
                host = email.SmtpSettings.SmtpServer;
                port = 25;
            }

            // One client serves every message of this call, in either mode; disposing it closes
            // the connection.
            using (var client = new SmtpClient(host, port) { EnableSsl = email.SmtpSettings.SecureConnection, Credentials = email.Credentials })
            {
                if (email.MailContentType == MailContentType.Wrapper)
                {
                    using (var message = CreateMessage(email, email.To, email.Cc, email.Bcc))
                    {
                        client.Send(message);
                    }

                    return;
                }

                // One empty list stands in for both Cc and Bcc; CreateMessage only reads it.
                var none = new List<MailAddress>();
                // Cc and Bcc recipients also get a message addressed to them alone in To, so
                // recipient macros expand for each one. For example, To a and Cc b send two
                // messages. An address listed twice receives two messages.
                foreach (var recipient in email.To.Concat(email.Cc).Concat(email.Bcc))
                {
                    using (var message = CreateMessage(email, new List<MailAddress> { recipient }, none, none))
                    {
                        client.Send(message);
                    }
                }
            }
        }

        #endregion

        #region Private methods

        private static MailMessage CreateMessage(EmailForSend email, List<MailAddress> to, List<MailAddress> cc, List<MailAddress> bcc)
        {
            // Macros are expanded for each message: with exactly one To address, the recipient
            // macros use that address; otherwise only the sender macros apply.
            var message = new MailMessage
            {
                From = email.From,
                Subject = ExpandMacros(email, email.Subject, to),
                Body = ExpandMacros(email, email.Body, to),
                IsBodyHtml = email.IsBodyHtml,
                Priority = email.Priority
            };
            to.ForEach(message.To.Add);
            cc.ForEach(message.CC.Add);
            bcc.ForEach(message.Bcc.Add);
            message.Headers.Add(email.Headers);

            foreach (var attachment in email.Attachments)
            {
                // Each message gets its own copy of the rewound source stream, so PassThru can
                // attach the same file once per recipient; disposing the MailMessage disposes its
                // attachments and their copies.
                var content = new MemoryStream();
                attachment.Content.Position = 0;
                attachment.Content.CopyTo(content);
                content.Position = 0;
                // With no content type given, the MIME type follows the file name, e.g. report.pdf
                // gives application/pdf.
                var part = new System.Net.Mail.Attachment(content, attachment.FileName, string.IsNullOrEmpty(attachment.ContentType) ? System.Web.MimeMapping.GetMimeMapping(attachment.FileName) : attachment.ContentType);
                if (attachment.ContentId != null)
                {
                    part.ContentId = attachment.ContentId;
                    part.ContentDisposition.Inline = true;
                }

                message.Attachments.Add(part);
            }

            return message;
        }

        /// <summary>
        /// WriteToLog carries messages for the workflow's log and WriteToServerLog carries messages
        /// for the server log; neither is raised without a subscriber.
        /// </summary>
        protected void OnWriteToLog(string message)
        {
            if (WriteToLog != null)
            {
                WriteToLog(this, new WriteToLogEventArgs(message));
            }
        }

        protected void OnWriteToServerLog(string message)
        {
            if (WriteToServerLog != null)
            {
                WriteToServerLog(this, new WriteToLogEventArgs(message));
            }
        }

        #endregion
    }
}

/*
 * Downloads the inbox of one mailbox over IMAP with MailKit and parses each message through
 * EmailHelper. The constructor only stores the server, port, SSL choice and login. GetAllMail and
 * GetEmails each open their own connection through Connect and close it through Disconnect in a
 * finally block. DownloadMessage instead works on a connection the caller has already opened with
 * Connect. Every download goes through Retrieve, which maps the 1-based sequence numbers used here
 * to MailKit's 0-based indices, and progress is reported through the WriteToServerLog event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FenmeBex.Activities.Common;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Security;
using Newtonsoft.Json;
using Rebex.Mail;

namespace WelteNo.Common.Email
{
    /// <summary>
    /// Receives the e-mail of a mailbox's inbox over IMAP (the IMAP twin of PopReceiver): the server is "host" or
    /// "host:port" (993 with SSL, else 143), the login the e-mail login/password that SetAuthentication saved.
    /// Messages are numbered from 1, oldest first.
    /// </summary>
    public class ImapReceiver : ICanWriteToLog
    {
        #region Constructors

        public ImapReceiver(string Server, string loginPassEmail, int SecureConnection)
        {
            if (string.IsNullOrWhiteSpace(Server))
            {
                throw new Exception("Cannot receive e-mail. Incorrect IMAP server address.");
            }

            // loginPassEmail is JSON with Login and Password members. When it is blank, both
            // fields stay null and Connect logs in with empty strings.
            if (!string.IsNullOrWhiteSpace(loginPassEmail))
            {
                dynamic loginPass = JsonConvert.DeserializeObject(loginPassEmail);
                userName = loginPass.Login;
                password = loginPass.Password;
            }

            // SecureConnection 1 means SSL, and any other value means a plain connection. useSsl
            // is set before the fallback below because the fallback picks the default port from
            // it. For example, a server string that does not parse, with SecureConnection 1,
            // connects to that whole string on port 993.
            useSsl = SecureConnection == 1;
            if (!EmailHelper.TryParseServerAddress(Server, out server, out port))
            {
                server = Server;
                port = useSsl ? 993 : 143;
            }
        }

        #endregion

        #region Events

        public event EventHandler<WriteToLogEventArgs> WriteToLog;
        public event EventHandler<WriteToLogEventArgs> WriteToServerLog;

        #endregion

        #region Fields

        private readonly string userName;
        private readonly string password;
        private readonly string server;
        private readonly int port;
        private readonly bool useSsl;
        /// <summary>
        /// Created by Connect and disposed by Disconnect; it is null until Connect first runs.
        /// </summary>
        private ImapClient imap;

        #endregion

        #region Public methods

        /// <summary>
        /// Connects, logs in and opens the inbox.
        /// </summary>
        public void Connect()
        {
            try
            {
                OnWriteToServerLog(string.Format("Connecting to the IMAP server {0}:{1} (SSL={2})...", server, port, useSsl));
                imap = new ImapClient();
                // SslOnConnect starts TLS as soon as the socket opens; None negotiates no TLS at
                // all.
                imap.Connect(server, port, useSsl ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.None);
                OnWriteToServerLog(string.Format("Authenticating on the IMAP server (UserName={0})...", userName));
                imap.Authenticate(userName ?? string.Empty, password ?? string.Empty);
                imap.Inbox.Open(FolderAccess.ReadWrite);
            }
            catch (Exception ex)
            {
                // A failure in connecting, logging in or opening the inbox is rethrown as one
                // exception, with the inner message appended.
                throw new Exception(string.Format("Cannot connect to the IMAP server. {0}", ex.Message));
            }
        }

        /// <summary>
        /// The newest messages of the inbox (all, or at most maxEmails), read and parsed; the connection is closed
        /// again.
        /// </summary>
        public EmailHelper.MessageInfoCollection GetAllMail(int? maxEmails)
        {
            var result = new EmailHelper.MessageInfoCollection();
            Connect();
            try
            {
                // Walks from the newest message down until maxEmails are read. With 10 messages
                // and maxEmails 3 it reads 10, 9 and 8; maxEmails 0 reads none, and null reads
                // all.
                for (int number = imap.Inbox.Count; number > 0 && (!maxEmails.HasValue || result.Count < maxEmails.Value); number--)
                {
                    var messageInfo = new EmailHelper.MessageInfo { SequenceNumber = number };
                    messageInfo.ExtractProperies(Retrieve(number));
                    messageInfo.MarkDownloaded();
                    result.Add(messageInfo);
                }
            }
            finally
            {
                Disconnect();
            }

            return result;
        }

        /// <summary>
        /// Every message of the inbox, oldest first; with deleteFromServer they are deleted from it once read.
        /// </summary>
        public List<MailMessage> GetEmails(bool deleteFromServer, ActionLogger logger)
        {
            // Routes this receiver's progress messages to the action's server log.
            WriteToServerLog += (sender, e) => logger.WriteToServerLog(e.Message);
            var result = new List<MailMessage>();
            Connect();
            try
            {
                // Reads oldest first, from number 1 up to Count.
                for (int number = 1; number <= imap.Inbox.Count; number++)
                {
                    result.Add(Retrieve(number));
                }

                if (deleteFromServer && result.Count > 0)
                {
                    // Indices 0 to Count-1 are exactly the messages read above. They are flagged
                    // as deleted, and only Expunge then removes them from the server.
                    imap.Inbox.AddFlags(Enumerable.Range(0, result.Count).ToList(), MessageFlags.Deleted, true);
                    imap.Inbox.Expunge();
                }
            }
            finally
            {
                Disconnect();
            }

            OnWriteToServerLog(string.Format("{0} message(s) have been received from the IMAP server.", result.Count));
            return result;
        }

        /// <summary>
        /// Reads a message marked to download on the open connection and fills its properties.
        /// </summary>
        public void DownloadMessage(EmailHelper.MessageInfo messageInfo, bool markForDelete)
        {
            // Messages that are not marked for download are skipped. imap is used directly, so
            // Connect must already have run.
            if (!messageInfo.NeedDownload)
                return;

            messageInfo.ExtractProperies(Retrieve(messageInfo.SequenceNumber));
            messageInfo.MarkDownloaded();
            if (markForDelete)
                messageInfo.MarkToDelete();
        }

        public void Disconnect()
        {
            OnWriteToServerLog("Disconnecting from the IMAP server...");
            imap.Disconnect(true);
            imap.Dispose();
        }

        #endregion

        #region Private methods

        private MailMessage Retrieve(int sequenceNumber)
        {
            OnWriteToServerLog(string.Format("Downloading message {0}...", sequenceNumber));
            var ms = new MemoryStream();
            // MailKit's folder indices start at 0, so sequence number 1 is index 0. The raw MIME
            // is copied into memory for EmailHelper.ParseMessage.
            imap.Inbox.GetMessage(sequenceNumber - 1).WriteTo(ms);
            return EmailHelper.ParseMessage(ms);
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

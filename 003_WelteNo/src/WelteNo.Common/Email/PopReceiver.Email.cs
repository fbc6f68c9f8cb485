/*
 * Reads a POP3 mailbox into parsed messages: GetEmails connects, retrieves each listed message
 * into its own memory stream, parses it and, if asked, deletes it by its sequence number, then
 * disconnects with false, or with true before rethrowing any failure.
 */
using System.Collections.Generic;
using System.IO;
using FenmeBex.Activities.Common;
using Rebex.Mail;

namespace WelteNo.Common.Email
{
    public partial class PopReceiver
    {
        /// <summary>
        /// Every message of the mailbox, oldest first; with deleteFromServer they are deleted from it once read.
        /// </summary>
        public List<MailMessage> GetEmails(bool deleteFromServer, ActionLogger logger)
        {
            // Sends this receiver's log messages, the closing count included, on to the action's
            // logger.
            WriteToServerLog += (sender, e) => logger.WriteToServerLog(e.Message);
            var result = new List<MailMessage>();
            Connect();
            try
            {
                foreach (var info in pop3.GetMessageList())
                {
                    var ms = new MemoryStream();
                    RetrieveMessage(info.SequenceNumber, ms);
                    result.Add(EmailHelper.ParseMessage(ms));
                    if (deleteFromServer)
                        pop3.Delete(info.SequenceNumber);
                }

                Disconnect(false);
            }
            catch
            {
                Disconnect(true);
                throw;
            }

            // Only reached when every message was read, since the catch rethrows.
            OnWriteToServerLog(string.Format("{0} message(s) have been received from the POP3 server.", result.Count));
            return result;
        }
    }
}

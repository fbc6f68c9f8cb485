/*
 * Sends one email whose attachments are downloaded over HTTP from a newline-separated list of file
 * addresses. The constructor copies the per-run parameters from the input object, and the stored
 * properties supply the SMTP, delivery, header and credential settings. ActionBody passes both to
 * a new EmailSender, fetches every attachment, converts the addresses, calls LoginToEmail and then
 * sends. Attachments are fetched first, so one missing file stops the action before the mail
 * login.
 */
using FenmeBex.Activities.Common;
using WelteNo.Common.Email;
using Microsoft.SharePoint.Client;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace WelteNo
{
    [FenmeBex.Activities.Common.WFAction(ID = "{D547960D-E27F-4A5B-A0A3-40B58BFB6DA5}")]
    public class SendEmailWithHttpFileAttachments : DirectActionWF<SendEmailWithHttpFileAttachmentsInput, SendEmailWithHttpFileAttachmentsOutput>
    {
        /// <summary>
        /// Created anew on each ActionBody run and null until then.
        /// </summary>
        private EmailSender sender = null;

        #region Persistent variables

        /// <summary>
        /// The stored properties are never assigned in this class; they are only read and passed
        /// unchanged to the EmailSender constructor.
        /// </summary>
        [WFStoreProperty]
        public string SmtpOptions { get; protected set; }

        [WFStoreProperty]
        public string EmailDeliveryOptions { get; protected set; }

        [WFStoreProperty]
        public string Headers { get; protected set; }

        [WFStoreProperty]
        public string LoginPassEmail { get; protected set; }

        [WFStoreProperty]
        public string TokenSharePoint { get; protected set; }

        [WFStoreProperty]
        public string TokenSPAutoLogon { get; protected set; }

        [WFStoreProperty]
        public string LoginPassSharePoint { get; protected set; }

        #endregion

        #region Parameters

        public string FromEmailHeader { get; set; }

        public Collection<string> ToEmailHeader { get; set; }

        public Collection<string> CcEmailHeader { get; set; }

        /// <summary>
        /// Typed object rather than a string collection and handed as-is to ParseMailAddresses,
        /// while To is converted one entry at a time.
        /// </summary>
        public object BccEmailHeader { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        public int Priority { get; set; }

        /// <summary>
        /// Holds one file address per line; GetAttachments splits it.
        /// </summary>
        public string AttachmentFiles { get; set; }

        #endregion

        public SendEmailWithHttpFileAttachments(SendEmailWithHttpFileAttachmentsInput input)
            : base(input)
        {
            //<param in="FromEmailHeader" ignore="true" />
            //<param in="ToEmailHeader" ignore="true" />
            //<param in="BccEmailHeader" ignore="true" />
            //<param in="Subject" ignore="true" />
            //<param in="Body" ignore="true" />
            //<param in="Priority" ignore="true" />
            //<param in="AttachmentFiles" ignore="true" />

            this.FromEmailHeader = input.FromEmailHeader;
            this.ToEmailHeader = input.ToEmailHeader;
            this.CcEmailHeader = input.CcEmailHeader;
            this.BccEmailHeader = input.BccEmailHeader;
            this.Subject = input.Subject;
            this.Body = input.Body;
            this.Priority = input.Priority;
            this.AttachmentFiles = input.AttachmentFiles;
        }

        //<code>
        public EmailSender.AttachmentForEmail[] GetAttachments(string AttachmentFiles)
        {
            // Splitting on both CR and LF with empty entries removed treats Windows and Unix line
            // ends alike, so "a\r\nb\n\n" gives ["a", "b"]. An empty string gives no entries, and
            // the email then goes out without attachments. A null string throws here.
            var files = AttachmentFiles.Split(new char[] {'\r', '\n'}, StringSplitOptions.RemoveEmptyEntries);
            // Sized from the line count; every slot is filled because any failed download throws
            // before the loop moves on.
            var attachments = new EmailSender.AttachmentForEmail[files.Length];

            int i = 0;
            foreach (var file in files)
            {
                string fileName;
                var stream = CommonHelper.GetFileFromHttp(file, out fileName);
                // A null stream counts as a missing file and aborts the whole send, naming the
                // address that failed.
                if (stream == null)
                {
                    throw new Exception("File not found: " + file);
                }

                // The third constructor argument is an empty string here; the list-item action
                // uses the two-argument form.
                attachments[i++] = new EmailSender.AttachmentForEmail(stream, fileName, "");
            }

            return attachments;
		}
		//</code>

		protected async override Task<SendEmailWithHttpFileAttachmentsOutput> ActionBody()
		{
			sender = new EmailSender(
				CurrentWeb,
				CurrentWeb.Url,
				TokenSharePoint,
				LoginPassSharePoint,
				TokenSPAutoLogon,
				SmtpOptions,
				EmailDeliveryOptions,
				Headers,
				LoginPassEmail);

			//<code>
			sender.WriteToLog += base.WriteToLog;
			sender.WriteToServerLog += this.WriteToServerLog;

			// Downloads run before LoginToEmail, so a bad address fails the action before the mail
			// login.
			var attachments = GetAttachments(this.AttachmentFiles);

			var addressFrom = sender.CreateMailAddress(FromEmailHeader);
			// ToEmailHeader must be non-null; each entry goes through CreateMailAddress, while Cc
			// and Bcc go to ParseMailAddresses below.
			var addressesTo = ToEmailHeader.Select(i => sender.CreateMailAddress(i)).ToList();

			// Built from the subject, body and all three recipient fields, and passed as the first
			// argument to InternalSendEmail, apart from the plain Subject.
			var messageSubject = CommonHelper.LogMessageSubject(Subject, Body, ToEmailHeader, CcEmailHeader, BccEmailHeader);

			sender.LoginToEmail();
            sender.InternalSendEmail(
                messageSubject,
				addressFrom,
				addressesTo,
				CommonHelper.ParseMailAddresses(CcEmailHeader, sender),
				CommonHelper.ParseMailAddresses(BccEmailHeader, sender),
				Subject,
				Body,
				Priority,
				attachments);
            //</code>

            return await Task.FromResult(new SendEmailWithHttpFileAttachmentsOutput());
		}
	}
}

/*
 * Sends one email whose attachments are SharePoint files listed as URL values in a
 * dictionary-shaped JSON input. The constructor copies the per-run parameters from the input,
 * including a TokenOrLoginPass string, and the stored properties hold the SMTP, delivery, header
 * and credential settings. ActionBody builds an EmailSender, and GetAttachments then hands the URL
 * strings to EmailHelper.GetAttachmentsByUrls along with a factory that makes a client context for
 * a given URI. Addresses are converted only after all attachments are in hand, and the mail login
 * and send follow.
 */
using DocumentFormat.OpenXml.Packaging;
using FenmeBex.Activities.Common;
using WelteNo.Common.Email;
using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace WelteNo
{
    public class SendEmailWithSharePointAttachmentsInput : WFActionInput
    {
        public string FromEmailHeader { get; set; }

        public Collection<string> ToEmailHeader { get; set; }

        public Collection<string> CcEmailHeader { get; set; }

        /// <summary>
        /// A JSON value rather than a string collection, passed unchanged to ParseMailAddresses.
        /// </summary>
        public Newtonsoft.Json.Linq.JContainer BccEmailHeader { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }
        
        public int Priority { get; set; }

        /// <summary>
        /// Must convert to a dictionary; only its string values are used as attachment URLs.
        /// </summary>
        public Newtonsoft.Json.Linq.JContainer AttachmentFiles { get; set; }

        /// <summary>
        /// Credential choice for every attachment download, kept apart from the stored SharePoint
        /// token and login-pass values that go to EmailSender.
        /// </summary>
        public string TokenOrLoginPass { get; set; }
    }

    public class SendEmailWithSharePointAttachmentsOutput : WFActionOutput
    {
    }

    /// <summary>
    /// The class also implements ISPWF, and GetAttachments passes this instance to
    /// GetClientContextByTokenOrLoginPass.
    /// </summary>
    [FenmeBex.Activities.Common.WFAction(ID = "{16C4FC29-A1F7-49FF-83DB-2084CA59A94A}")]
    public class SendEmailWithSharePointAttachments : DirectActionWF<SendEmailWithSharePointAttachmentsInput, SendEmailWithSharePointAttachmentsOutput>, ISPWF
    {
        private EmailSender sender = null;

        #region Persistent variables

        [WFStoreProperty]
        public string TokenSharePoint { get; protected set; }

        [WFStoreProperty]
        public string TokenSPAutoLogon { get; protected set; }

        [WFStoreProperty]
        public string LoginPassSharePoint { get; protected set; }

        [WFStoreProperty]
        public string SmtpOptions { get; protected set; }

        [WFStoreProperty]
        public string EmailDeliveryOptions { get; protected set; }

        [WFStoreProperty]
        public string Headers { get; protected set; }

        [WFStoreProperty]
        public string LoginPassEmail { get; protected set; }

        #endregion

        public string FromEmailHeader { get; set; }

        public Collection<string> ToEmailHeader { get; set; }

        public Collection<string> CcEmailHeader { get; set; }

        public Newtonsoft.Json.Linq.JContainer BccEmailHeader { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        public int Priority { get; set; }

        public Newtonsoft.Json.Linq.JContainer AttachmentFiles { get; set; }

        public string TokenOrLoginPass { get; set; }

        public SendEmailWithSharePointAttachments(SendEmailWithSharePointAttachmentsInput input)
            : base(input)
        {
            //<param in="FromEmailHeader" ignore="true" />
            //<param in="ToEmailHeader" ignore="true" />
            //<param in="BccEmailHeader" ignore="true" />
            //<param in="Subject" ignore="true" />
            //<param in="Body" ignore="true" />
            //<param in="Priority" ignore="true" />
            //<param in="AttachmentFiles" ignore="true" />
            //<param in="TokenOrLoginPass" ignore="true" />

            this.FromEmailHeader = input.FromEmailHeader;
            this.ToEmailHeader = input.ToEmailHeader;
            this.CcEmailHeader = input.CcEmailHeader;
            this.BccEmailHeader = input.BccEmailHeader;
            this.Subject = input.Subject;
            this.Body = input.Body;
            this.Priority = input.Priority;
            this.AttachmentFiles = input.AttachmentFiles;
            this.TokenOrLoginPass = input.TokenOrLoginPass;
        }

        protected EmailSender.AttachmentForEmail[] GetAttachments()
        {
            Dictionary<string, object> attachmentUrls;
            // TryGetDictionary turns the JSON container into name-value pairs. Keys are ignored,
            // and OfType keeps only the string values, so a non-string value is skipped without
            // error. For example, {"a": "url1", "b": 5} downloads url1 only.
            if (TryGetDictionary(this.AttachmentFiles, out attachmentUrls))
            {
                return EmailHelper.GetAttachmentsByUrls(attachmentUrls.Values.OfType<string>(), uri => GetClientContextByTokenOrLoginPass(uri, this, this.TokenOrLoginPass), this.WriteToLog);
            }

            // Reached when AttachmentFiles cannot be read as a dictionary; the action fails before
            // any address conversion or mail login.
            throw new Exception("Invalid dictionary variable");
        }

        /// <summary>
        /// Builds a context for uri with the same arguments as the factory used in GetAttachments.
        /// </summary>
        private Microsoft.SharePoint.Client.ClientContext GetClientContext(Uri uri)
        {
            return GetClientContextByTokenOrLoginPass(uri, this, this.TokenOrLoginPass);
        }

		protected async override Task<SendEmailWithSharePointAttachmentsOutput> ActionBody()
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
			sender.WriteToLog += this.WriteToLog;
			sender.WriteToServerLog += this.WriteToServerLog;

			// Downloads come first, so a bad attachment URL stops the action before LoginToEmail.
			var attachments = GetAttachments();

			var addressFrom = sender.CreateMailAddress(FromEmailHeader);
			var addressesTo = ToEmailHeader.Select(i => sender.CreateMailAddress(i)).ToList();

			// Here Bcc is a JSON container, given to the same helper as in the other send actions.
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

            return await Task.FromResult(new SendEmailWithSharePointAttachmentsOutput());
		}
	}
}

/*
 * Sends one email whose attachments are the files attached to a SharePoint list item named by a
 * URL. The action copies its per-run parameters in the constructor and reads stored SMTP,
 * delivery, header and credential settings. ActionBody builds an EmailSender, and GetAttachments
 * then opens a separate SharePoint connection, finds the item and downloads each attachment. That
 * connection is released before the addresses are converted, the mail login happens and the
 * message is sent.
 */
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
    public class SendEmailWithListItemAttachmentsInput : WFActionInput
    {
        public string FromEmailHeader { get; set; }

        public Collection<string> ToEmailHeader { get; set; }

        public Collection<string> CcEmailHeader { get; set; }

        public object BccEmailHeader { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        public int Priority { get; set; }

        /// <summary>
        /// Address of the list item whose attachments are sent; GetAttachments resolves it.
        /// </summary>
        public string ItemUrl { get; set; }
    }

    /// <summary>
    /// Carries no fields; the action returns an empty instance after sending.
    /// </summary>
    public class SendEmailWithListItemAttachmentsOutput : WFActionOutput
    {
    }

    [FenmeBex.Activities.Common.WFAction(ID = "{5BB40B09-513E-438B-9821-4C4EF2809A4E}")]
    public class SendEmailWithListItemAttachments : DirectActionWF<SendEmailWithListItemAttachmentsInput, SendEmailWithListItemAttachmentsOutput>
    {
        private EmailSender sender = null;

        /// <summary>
        /// Unlike the other parameters it has a protected setter, so only this class or derived
        /// code can set it.
        /// </summary>
        public string ItemUrl { get; protected set; }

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

        public string FromEmailHeader { get; set; }

        public Collection<string> ToEmailHeader { get; set; }

        public Collection<string> CcEmailHeader { get; set; }

        public object BccEmailHeader { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        public int Priority { get; set; }

        public SendEmailWithListItemAttachments(SendEmailWithListItemAttachmentsInput input)
            : base(input)
		{
            //<param in="ItemUrl" ignore="true" />
            //<param in="FromEmailHeader" ignore="true" />
            //<param in="ToEmailHeader" ignore="true" />
            //<param in="BccEmailHeader" ignore="true" />
            //<param in="Subject" ignore="true" />
            //<param in="Body" ignore="true" />
            //<param in="Priority" ignore="true" />

            this.ItemUrl = input.ItemUrl;
			this.FromEmailHeader = input.FromEmailHeader;
            this.ToEmailHeader = input.ToEmailHeader;
            this.CcEmailHeader = input.CcEmailHeader;
            this.BccEmailHeader = input.BccEmailHeader;
            this.Subject = input.Subject;
            this.Body = input.Body;
            this.Priority = input.Priority;
        }

        protected EmailSender.AttachmentForEmail[] GetAttachments()
        {
            // The context is built from TargetUri and the stored SharePoint token, login-pass and
            // auto-logon values. The using block disposes the SharePoint object after every
            // attachment has been read.
            using (var sp = new SharePoint(GetClientContextByTokenOrLoginPass(TargetUri, this.TokenSharePoint, this.LoginPassSharePoint, this.TokenSPAutoLogon)))
            {
                // The log handlers are hooked before any lookup, so the item search and the
                // downloads can report through this action's logs.
                sp.WriteToLog += this.WriteToLog;
                sp.WriteToServerLog += this.WriteToServerLog;

                // The expression names AttachmentFiles, the collection the loop below reads.
                var item = sp.GetListItemByDocumentUrl(ItemUrl, i => i.AttachmentFiles);
                var result = new List<EmailSender.AttachmentForEmail>();
                // An item with no attachments yields an empty array, and the email is sent without
                // any.
                foreach (Attachment attachment in item.AttachmentFiles)
                {
                    var url = attachment.ServerRelativeUrl;
                    var file = sp.DownloadFile(url);

                    // Each downloaded file becomes a MemoryStream paired with the attachment's own
                    // file name; no third argument is given, unlike in the HTTP variant.
                    result.Add(new EmailSender.AttachmentForEmail(file.ToMemoryStream(), attachment.FileName));
                }

                return result.ToArray();
            }
        }

		protected async override Task<SendEmailWithListItemAttachmentsOutput> ActionBody()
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

			// Attachments are fetched before the mail login, so a missing item or a failed
			// download stops the action before LoginToEmail is reached.
			var attachments = GetAttachments();

			var addressFrom = sender.CreateMailAddress(FromEmailHeader);
			var addressesTo = ToEmailHeader.Select(i => sender.CreateMailAddress(i)).ToList();

			var messageSubject = CommonHelper.LogMessageSubject(Subject, Body, ToEmailHeader, CcEmailHeader, BccEmailHeader);

			sender.LoginToEmail();
			// The argument order matches the other send actions: the derived summary string,
			// sender, To list, parsed Cc and Bcc, then subject, body, priority and the attachment
			// array.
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

            return await Task.FromResult(new SendEmailWithListItemAttachmentsOutput());
            }
	}
}

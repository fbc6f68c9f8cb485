/*
 * Sends one email with no attachments. The constructor copies the sender, recipients, subject,
 * body and priority from the input, and the stored properties supply the SMTP, delivery, header
 * and credential settings. ActionBody passes those settings to a new EmailSender, hooks its logs,
 * converts the addresses, logs in to mail and sends, then returns an empty output.
 */
using FenmeBex.Activities.Common;
using WelteNo.Common.Email;
using Microsoft.SharePoint.Client;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace WelteNo
{
    public class SendEmailWithoutAttachmentsInput : WFActionInput
    {
        public string FromEmailHeader { get; set; }

        public Collection<string> ToEmailHeader { get; set; }

        public Collection<string> CcEmailHeader { get; set; }

        /// <summary>
        /// A JSON value handed unchanged to ParseMailAddresses, while To is a plain string
        /// collection converted one entry at a time.
        /// </summary>
        public Newtonsoft.Json.Linq.JContainer BccEmailHeader { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        public int Priority { get; set; }
    }

    public class SendEmailWithoutAttachmentsOutput : WFActionOutput
    {
    }

    [FenmeBex.Activities.Common.WFAction(ID = "{E2E7B984-9B5D-4221-837A-4FE4FBCF9484}")]
    public class SendEmailWithoutAttachments : DirectActionWF<SendEmailWithoutAttachmentsInput, SendEmailWithoutAttachmentsOutput>
    {
        // declare a EmailSender to send email
        private EmailSender sender = null;

        #region Persistent variables

        /// <summary>
        /// The stored properties are not assigned in this class; they are only read when ActionBody
        /// builds the EmailSender.
        /// </summary>
        [WFStoreProperty]
        public string SmtpOptions { get; protected set; }

        [WFStoreProperty]
        public string EmailDeliveryOptions { get; protected set; }

        [WFStoreProperty]
        public string Headers { get; protected set; }

        [WFStoreProperty]
        public string LoginPassEmail { get; protected set; }

        /// <summary>
        /// The SharePoint credential values go to EmailSender even though this action downloads
        /// nothing itself.
        /// </summary>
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

        public Newtonsoft.Json.Linq.JContainer BccEmailHeader { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        public int Priority { get; set; }
        #endregion

        public SendEmailWithoutAttachments(SendEmailWithoutAttachmentsInput input)
            : base(input)
        {
            //<param in="FromEmailHeader" ignore="true" />
            //<param in="ToEmailHeader" ignore="true" />
            //<param in="BccEmailHeader" ignore="true" />
            //<param in="Subject" ignore="true" />
            //<param in="Body" ignore="true" />
            //<param in="Priority" ignore="true" />

            this.FromEmailHeader = input.FromEmailHeader;
            this.ToEmailHeader = input.ToEmailHeader;
            this.CcEmailHeader = input.CcEmailHeader;
            this.BccEmailHeader = input.BccEmailHeader;
            this.Subject = input.Subject;
            this.Body = input.Body;
            this.Priority = input.Priority;
        }

        protected async override Task<SendEmailWithoutAttachmentsOutput> ActionBody()
		{
            // A new sender is built on each run from the current stored properties and the site
            // URL.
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
			// Both log events are hooked before any address conversion or login, so any messages
			// those steps raise reach this action's logs.
			sender.WriteToServerLog += WriteToServerLog;

			var addressFrom = sender.CreateMailAddress(FromEmailHeader);
			// ToEmailHeader must be non-null; an empty collection gives an empty To list.
			var addressesTo = ToEmailHeader.Select(i => sender.CreateMailAddress(i)).ToList();

			var messageSubject = CommonHelper.LogMessageSubject(Subject, Body, ToEmailHeader, CcEmailHeader, BccEmailHeader);

			// Login comes after every address has been converted, so a conversion that throws
			// stops the action before the mail login.
			sender.LoginToEmail();
			// No attachment argument is given here, while the other send actions pass an array
			// last. The awaited Task.FromResult below wraps an output that is already finished, so
			// the method completes as soon as the send returns.
			sender.InternalSendEmail(
				messageSubject,
				addressFrom,
				addressesTo,
				CommonHelper.ParseMailAddresses(CcEmailHeader, sender),
                CommonHelper.ParseMailAddresses(BccEmailHeader, sender),
                Subject,
				Body,
				Priority);
            //</code>

            return await Task.FromResult(new SendEmailWithoutAttachmentsOutput());
            }
    }
}

/*
 * Defines three workflow actions that connect SharePoint lists and folders with e-mail, plus their
 * input and output types. ReceiveEmailToListItemPop reads unread POP3 messages and turns each one
 * into a list item with mapped fields, an HTML body and optional attachments, then deletes the
 * messages from the server. SaveEmailAttachments parses a raw MIME string and uploads its
 * non-inline attachments whose names match a mask into a SharePoint folder.
 * SendEmailWithDocumentAsAttachment loads one document by URL and sends it as an attachment
 * through the shared e-mail sender. Each action validates its arguments first, and then does its
 * work inside the async ActionBody.
 */
using System;
using System.Linq;
using System.Web;
using System.Net.Http;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Security.Principal;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;
using FenmeBex.Activities.Common;

 using WelteNo.Common;



namespace WelteNo
{
    #region ReceiveEmailToListItemPop
    /// <summary>
    /// Action that copies unread POP3 mail into a SharePoint list. ActionBody must run first,
    /// because it creates SP and receiver, which RecieveMail and every helper below use.
    /// </summary>
    [WFAction(ID = "{F1A2F4B7-ABE7-4129-893B-86100C1D9B3D}")]
    public class ReceiveEmailToListItemPop : DirectActionWF<ReceiveEmailToListItemPopInput, ReceiveEmailToListItemPopOutput>, ISPWF
    {
        /// <summary>
        /// Created in ActionBody with AutoDownloadMessages off, so RecieveMail has to download each
        /// message body itself before it reads the message.
        /// </summary>
        public Common.Email.PopReceiver receiver;
        /// <summary>
        /// SharePoint wrapper built from TokenOrLoginPass at the start of ActionBody;
        /// ValidateArguments and every list, field and file call below go through it.
        /// </summary>
        private SharePoint SP;

        /*Properties of Arguments*/

        public int IncludeAttachments { get; protected set; }


        /*Properties of Arguments*/


        public string ListUrl { get; protected set; }


        /*Properties of Arguments*/


        public string InlineFolderUrl { get; protected set; }


        /*Properties of Arguments*/

        public ReceiveEmailToListItemPopInput input { get; protected set; }


        /// <summary>
        /// A value of zero or less means no limit; MaxEmails turns such values into null.
        /// </summary>
        public int MaxEmailsToDownload
        {
            get;
            set;
        }


        /// <summary>
        /// Passed to GetClientContextByTokenOrLoginPass together with TargetUri to open the
        /// SharePoint context.
        /// </summary>
        public string TokenOrLoginPass { get; protected set; }


        /// <summary>
        /// POP3 credential handed to PopReceiver; unlike the fields above, the constructor does not
        /// copy it from the input.
        /// </summary>
        [WFStoreProperty]
        public string LoginPassEmail
        {
            get;
            protected set;
        }

        [WFStoreProperty]
        public string TokenSharePoint
        {
            get;
            protected set;
        }

        [WFStoreProperty]
        public string TokenSPAutoLogon
        {
            get;
            protected set;
        }

        [WFStoreProperty]
        public string LoginPassSharePoint
        {
            get;
            protected set;
        }

        /*Properties of Arguments*/


        public ReceiveEmailToListItemPop(ReceiveEmailToListItemPopInput input) : base (input)
        {
            // A nonzero IncludeAttachments makes RecieveMail upload each message's attachments;
            // zero skips them.
            IncludeAttachments = input.IncludeAttachments;
            ListUrl = input.ListUrl;
            InlineFolderUrl = input.InlineFolderUrl;
            // The whole input is kept because ActionBody still reads Server and SecureConnection
            // from it.
            this.input = input;
            MaxEmailsToDownload = input.MaxEmailsToDownload;
            TokenOrLoginPass = input.TokenOrLoginPass;
        }
        /// <summary>
        /// Running count across all RecieveMail calls on this instance; it feeds both the MaxEmails
        /// cutoff and the final log line.
        /// </summary>
        protected int messagesProcessed = 0;
        /// <summary>
        /// Maps the raw setting to a nullable limit, for example 5 gives 5 while 0 or -1 give null,
        /// and null means the loop never stops early.
        /// </summary>
        protected int? MaxEmails
        {
            get
            {
                int? maxEmails = null;
                if (MaxEmailsToDownload > 0)
                {
                    maxEmails = MaxEmailsToDownload;
                }

                return maxEmails;
            }
        }
        /// <summary>
        /// Needs SP to exist, so it can only run after the context is created in ActionBody; an
        /// empty folder URL is allowed and just turns off inline-image extraction.
        /// </summary>
        protected void ValidateArguments()
        {
            if (!string.IsNullOrWhiteSpace(InlineFolderUrl) && SP.GetFolderByAbsoluteUrl(InlineFolderUrl) == null)
            {
                throw new ParameterException("Folder Url is invalid: " + InlineFolderUrl);
            }
        }

        protected override async Task<ReceiveEmailToListItemPopOutput> ActionBody()
        {
            // The context is built before validation because checking the folder URL needs a live
            // SharePoint connection.
            SP = new SharePoint(GetClientContextByTokenOrLoginPass(TargetUri, this, TokenOrLoginPass));
            SP.WriteToLog += WriteToLog;
            SP.WriteToServerLog += WriteToServerLog;
            ValidateArguments();

            // Only message headers are fetched here; bodies are pulled on demand in RecieveMail.
            receiver = new Common.Email.PopReceiver(input.Server, LoginPassEmail, input.SecureConnection) { AutoDownloadMessages = false };
            receiver.WriteToLog += WriteToLog;
            receiver.WriteToServerLog += WriteToServerLog;
            receiver.Connect();
            try
            {
                bool hasNewMessages;
                // Asks for up to int.MaxValue unread messages, so in effect every unread message
                // is returned as one collection.
                var messages = receiver.GetUnreadMessages(int.MaxValue, true, out hasNewMessages);
                RecieveMail(messages);
                // Deletion and the normal disconnect happen only after RecieveMail returns without
                // an exception; any failure goes to the catch, which disconnects with true and
                // rethrows.
                receiver.DeleteMessages(messages);
                receiver.Disconnect(false);
            }
            catch
            {
                receiver.Disconnect(true);
                throw;
            }

            WriteToLog(string.Format("{0} e-mail message(s) have been added to the list.", messagesProcessed));
            return new ReceiveEmailToListItemPopOutput { Succeded = true };
        }

        /// <summary>
        /// Creates one list item per message in its own query, then adds attachments in further
        /// queries against that saved item. Each message is cleaned up and counted before the loop
        /// checks the MaxEmails limit.
        /// </summary>
        public void RecieveMail(Common.Email.EmailHelper.MessageInfoCollection messages)
        {
            // A null or empty collection returns before the list is loaded, so no SharePoint round
            // trip happens.
            if (messages == null || messages.Count == 0)
            {
                return;
            }

            // Fields are loaded together with the list because GetFieldOrNull walks list.Fields
            // for every value it sets.
            List list = SP.GetListByUrl(ListUrl, l => l.Fields);

            foreach (var msg in messages)
            {
                if (msg.NeedDownload)
                {
                    // Pulls the full message, attachments and inline images included, which the
                    // field mapping and the uploads below read.
                    receiver.DownloadMessage(msg, true);
                }

                ListItem item = null;
                // Looked up outside the item query; an unknown sender gives null, and
                // SetFieldValue then leaves the FromUser field unset.
                var fromUser = GetUserOrNull(msg.SenderAddress);

                // Every field assignment and the Update are queued inside this one query, so the
                // item is created with all its values in a single round trip; SetHtmlBody may
                // queue inline image uploads into the same batch.
                SP.NewQuery().ExecuteQuery(() =>
                {
                    item = list.AddItem(new ListItemCreationInformation());
                    // An empty or null subject becomes "No subject", so the Title field is never
                    // left blank.
                    SetFieldValue(list, item, Common.Email.EmailHelper.KnownFields.Title, (!string.IsNullOrEmpty(msg.Subject)) ? msg.Subject : "No subject");
                    SetFieldValue(list, item, Common.Email.EmailHelper.KnownFields.Importance, msg.Importance);
                    SetFieldValue(list, item, Common.Email.EmailHelper.KnownFields.FromName, msg.FromName);
                    SetFieldValue(list, item, Common.Email.EmailHelper.KnownFields.FromUser, fromUser);
                    SetFieldValue(list, item, Common.Email.EmailHelper.KnownFields.FromAddress, msg.FromEmail);
                    SetFieldValue(list, item, Common.Email.EmailHelper.KnownFields.TextBody, msg.BodyText);
                    SetFieldValue(list, item, Common.Email.EmailHelper.KnownFields.ToAsString, msg.ToAsString);
                    SetFieldValue(list, item, Common.Email.EmailHelper.KnownFields.CCString, msg.CcAsString);
                    SetFieldValue(list, item, Common.Email.EmailHelper.KnownFields.ReplyToString, msg.ReplyTo);
                    SetFieldValue(list, item, Common.Email.EmailHelper.KnownFields.MailHeaders, msg.Headers);
                    SetFieldValue(list, item, Common.Email.EmailHelper.KnownFields.Date, msg.DateSent);
                    SetHtmlBody(list, item, msg, InlineFolderUrl);

                    item.Update();
                });

                // Counts failed uploads for this message only, so the fallback names restart at 1
                // for each message.
                int inv = 0;
                if (IncludeAttachments != 0)
                {
                    // add attachments
                    foreach (var kvp in msg.Attachments)
                    {
                        // Attachments with null or zero-length content are skipped without any
                        // message in the log.
                        if (kvp.Value != null && kvp.Value.Length != 0)
                        {                            
                            try
                            {
                                // Each attachment goes in its own query, so one bad file name
                                // fails only that upload and not the item or the other
                                // attachments.
                                SP.NewQuery().ExecuteQuery(() =>
                                {
                                    var ai = new AttachmentCreationInformation();
                                    ai.ContentStream = new MemoryStream(kvp.Value);
                                    ai.FileName = SP.ReplaceInvalidFilenameChars(kvp.Key);
                                    item.AttachmentFiles.Add(ai);

                                    SP.cnt.Load(item);

                                });                   
                            }
                            catch
                            {
                                // Fallback after any failure: the same bytes are uploaded again
                                // under a generated name that keeps the extension, for example the
                                // second failure for "report.pdf" becomes "InvalidFileName2.pdf".
                                inv++;
                                SP.NewQuery().ExecuteQuery(() =>
                                {
                                    var ai = new AttachmentCreationInformation();
                                    ai.ContentStream = new MemoryStream(kvp.Value);
                                    ai.FileName = "InvalidFileName" + inv + Path.GetExtension(kvp.Key);
                                    item.AttachmentFiles.Add(ai);

                        SP.cnt.Load(item);

                }); 
                            }
                        }
                    }
                }

                // Called before counting, so a message that hits the limit is still cleaned up.
                msg.CleanUp();

                messagesProcessed += 1;
                // Checked after the increment, so with a limit of 3 the loop breaks right after
                // the third message has been stored.
                if (MaxEmails != null && messagesProcessed >= MaxEmails)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Writes a value into the item only when the value is non-null, the list has a field with
        /// that title or internal name, and the value's CLR type fits the field type. On a type
        /// mismatch it logs a message and leaves the field unchanged.
        /// </summary>
        private void SetFieldValue(List list, ListItem item, string fieldName, object value)
        {
            if (value == null) { return; }

            Type t = value.GetType();

            Field f = GetFieldOrNull(list, fieldName);
            if (f == null) { return; }

            // Items are indexed by internal name, so a match found by display title is turned into
            // its internal name here.
            fieldName = f.InternalName;
            FieldType ft = f.FieldTypeKind;

            if (t == typeof(User) && f.Equals(FieldType.User))
            {
            }
            else if (ft.Equals(FieldType.Number) && (t == typeof(uint) || t == typeof(int) || t == typeof(float) || t == typeof(byte)))
            {
            }
            else
            {
                // EmailHelper.check decides whether the CLR type fits the SharePoint field type;
                // if it does not, the field is skipped, not converted.
                if (Common.Email.EmailHelper.check(t, ft) == false)
                {
                    WriteToLog(
                        string.Format("Field '{0}' should have data type '{1}' instead of '{2}'. Field's value was not modified.",
                        fieldName, f.TypeAsString, value.GetType().FullName));
                    return;
                }
                // A single-line text field cannot hold line breaks, so for example a header block
                // containing Environment.NewLine is rejected here instead of being written.
                if (t == typeof(string) && f is FieldText && (value as string).Contains(Environment.NewLine))
                {
                    WriteToLog(
                        string.Format("Column '{0}' should have type 'Multiple Lines of Text' instead of 'Single Line of Text'. Field's value was not modified.",
                        fieldName, f.TypeAsString, value.GetType().FullName));
                    return;
                }
            }

            item[fieldName] = value;
        }

        /// <summary>
        /// Only HweItemNotFoundException is turned into null; any other lookup failure reaches the
        /// caller.
        /// </summary>
        private User GetUserOrNull(string loginOrEmail)
        {
            try
            {
                return SP.GetUserByEmailOrLogin(loginOrEmail);
            }
            catch (HweItemNotFoundException)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the first field, in list order, whose title or internal name matches without
        /// regard to case; it needs list.Fields to be loaded already.
        /// </summary>
        private static Field GetFieldOrNull(List list, string fieldName)
        {
            Field f = null;

            foreach (var field in list.Fields)
            {
                if (field.Title.Equals(fieldName, StringComparison.OrdinalIgnoreCase) ||
                    field.InternalName.Equals(fieldName, StringComparison.OrdinalIgnoreCase))
                {
                    f = field;
                    break;
                }
            }

            return f;
        }

        /// <summary>
        /// Fills the Description field with the HTML body. When an inline folder is given, it first
        /// uploads each image the body refers to by "cid:" and points those references at the
        /// uploaded file URLs.
        /// </summary>
        private void SetHtmlBody(List list, ListItem item, Common.Email.EmailHelper.MessageInfo mi, string InlineFolderUrl)
        {
            // Without an inline folder the raw HTML is stored unchanged, including any cid:
            // references.
            if (string.IsNullOrEmpty(InlineFolderUrl))
            {
                SetFieldValue(list, item, Common.Email.EmailHelper.KnownFields.Description, mi.BodyHtml);
                return;
            }

            Field f = GetFieldOrNull(list, Common.Email.EmailHelper.KnownFields.Description);
            if (f != null)
            {
                var folder = SP.GetFolderByAbsoluteUrl(InlineFolderUrl);

                // Only Note, File and Text fields take the rewritten body; any other type is
                // logged and left unset.
                if (f.FieldTypeKind.Equals(FieldType.Note) == false && f.FieldTypeKind.Equals(FieldType.File) == false &&
                    f.FieldTypeKind.Equals(FieldType.Text) == false)
                {
                    WriteToLog(
                        string.Format("Field '{0}' should have data type '{1}' instead of '{2}'. Field's value was not modified.",
                        Common.Email.EmailHelper.KnownFields.Description, f.TypeAsString, "System.String"));
                    return;
                }

                // If anything in the image rewriting throws, the catch logs how the column has to
                // be set up and stores the unmodified HTML instead.
                try
                {
                    string body = mi.BodyHtml;

                    foreach (var imgInfo in mi.InlineImages)
                    {
                        var img = imgInfo.Key;
                        string cid = string.Format("cid:{0}", img.ContentId);

                        // Images the body never mentions are not uploaded.
                        if (body.IndexOf(cid, 0, StringComparison.CurrentCultureIgnoreCase) >= 0)
                        {
                            string filename = img.FileName;

                            if (string.IsNullOrEmpty(filename))
                            {
                                // A nameless image gets a 32-character hex GUID with no extension
                                // as its name.
                                filename = Guid.NewGuid().ToString("N");
                            }

                            foreach (char c in Path.GetInvalidFileNameChars())
                            {
                                filename = filename.Replace(c, '_');
                            }

                            string url = folder.ServerRelativeUrl.TrimEnd('/') + "/" + filename;

                            // On a name clash a GUID is put before the extension, for example
                            // "logo.png" becomes "logo_<32 hex chars>.png", so existing files are
                            // not replaced even though Overwrite is set.
                            if (SP.GetFileByUrl(url) != null)
                            {
                                // the file already exists, generate new file name: orig_name_xxxxx.ext
                                url = folder.ServerRelativeUrl.TrimEnd('/') + "/" + Path.GetFileNameWithoutExtension(filename) + "_" +
                                      Guid.NewGuid().ToString("N") + Path.GetExtension(filename);
                            }

                            var info = new FileCreationInformation();
                            info.Overwrite = true;
                            info.Url = url;
                            info.ContentStream = new MemoryStream(imgInfo.Value);
                            folder.Files.Add(info);

                            // Each cid: reference, matched without regard to case, is replaced
                            // with the URL-encoded server-relative path of the uploaded image.
                            body = Common.Email.EmailHelper.Replace(body, cid, HttpUtility.UrlPathEncode(url), StringComparison.CurrentCultureIgnoreCase);
                        }
                    }

                    SetFieldValue(list, item, Common.Email.EmailHelper.KnownFields.Description, body);
                }
                catch
                {
                    WriteToLog(
                        string.Format("If you want to keep inline images, '{0}' must be 'Multiple lines of text' column with 'enhanced rich text' option enabled.",
                        Common.Email.EmailHelper.KnownFields.Description));
                    SetFieldValue(list, item, Common.Email.EmailHelper.KnownFields.Description, mi.BodyHtml);
                }

                return;
            }

            SetFieldValue(list, item, Common.Email.EmailHelper.KnownFields.Description, mi.BodyHtml);
        }


    }
    #endregion ReceiveEmailToListItemPop



    #region SaveEmailAttachments
    /// <summary>
    /// Action that uploads the file attachments of a raw MIME message into a SharePoint folder and
    /// returns a map from each file name to its absolute URL.
    /// </summary>
    [WFAction(ID = "{F6750264-31B2-449C-9CCF-5EE7D7E16E4B}")]
    public class SaveEmailAttachments : DirectActionWF<SaveEmailAttachmentsInput, SaveEmailAttachmentsOutput>, ISPWF
    {

        /*Properties of Arguments*/


        public string Mask { get; protected set; }


        /*Properties of Arguments*/


        public string MimeBody { get; protected set; }


        /*Properties of Arguments*/


        public string Url { get; protected set; }



        /*Properties of Arguments*/


        public string TokenOrLoginPass { get; protected set; }



        [WFStoreProperty]
        public string TokenSharePoint
        {
            get;
            protected set;
        }

        [WFStoreProperty]
        public string TokenSPAutoLogon
        {
            get;
            protected set;
        }

        [WFStoreProperty]
        public string LoginPassSharePoint
        {
            get;
            protected set;
        }

        /*Properties of Arguments*/


        public SaveEmailAttachments(SaveEmailAttachmentsInput input) : base (input)
        {
            Mask = input.Mask;
            MimeBody = input.MimeBody;
            Url = input.Url;
            TokenOrLoginPass = input.TokenOrLoginPass;
        }

        /// <summary>
        /// Url and MimeBody must hold non-whitespace text; an empty Mask is allowed.
        /// </summary>
        protected void ValidateArguments()
        {
            if (string.IsNullOrWhiteSpace(Url)) { throw new ParameterEmptyException("Url"); }
            if (string.IsNullOrWhiteSpace(MimeBody)) { throw new ParameterEmptyException("MimeBody"); }
        }

        /// <summary>
        /// An attachment counts only if it has a file name and a content disposition that is not
        /// inline; attachments with no disposition are left out.
        /// </summary>
        private bool IsNotInline(Rebex.Mail.Attachment att)
        {            
            return !string.IsNullOrEmpty(att.FileName) && att.ContentDisposition != null && !att.ContentDisposition.Inline;
        }

        /// <summary>
        /// Stops at the first qualifying attachment, so the upload step runs only when at least one
        /// file would be saved.
        /// </summary>
        private bool IsMessageContainsAttachments(Rebex.Mail.MailMessage message)
        {
            foreach (var att in message.Attachments)
            {
                if (IsNotInline(att))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Saves the attachments of the message whose names match the mask (wildcards * and ?, several masks separated
        /// by ';'; none: all) into the folder at Url; the output maps each file name to its URL.
        /// </summary>
        protected override async Task<SaveEmailAttachmentsOutput> ActionBody()
        {
            ValidateArguments();
            var message = new Rebex.Mail.MailMessage();
            try
            {
                // The MIME text becomes bytes through Encoding.Default before parsing; any parse
                // failure is wrapped in an HweException.
                message.Load(new MemoryStream(System.Text.Encoding.Default.GetBytes(MimeBody)));
            }
            catch (Exception exc)
            {
                throw new HweException("Could not parse MIME body.", exc);
            }

            // A message with no qualifying attachments returns this empty dictionary with Succeded
            // set to true.
            var output = new SaveEmailAttachmentsOutput { Succeded = true, OutputDictionary = new Dictionary<string, object>() };
            if (!IsMessageContainsAttachments(message))
            {
                WriteToLog("The e-mail message has no attachments.");
                return output;
            }

            var masks = new PecuniaCommunication.Data.PatternSet(Mask);
            // Url has to be absolute, because it is turned into a Uri for the context; the using
            // block disposes the SharePoint wrapper after the uploads.
            using (var sp = new SharePoint(GetClientContextByTokenOrLoginPass(new Uri(Url), this, TokenOrLoginPass)))
            {
                sp.WriteToLog += WriteToLog;
                sp.WriteToServerLog += WriteToServerLog;
                var folder = sp.GetFolderByAbsoluteUrl(Url);
                foreach (var att in message.Attachments.Where(IsNotInline).Where(a => masks.IsMatch(a.FileName)))
                {
                    var file = sp.AddFile(folder, sp.ReplaceInvalidFilenameChars(att.FileName), att.GetContentStream());
                    sp.Load(file, f => f.ServerRelativeUrl);
                    // Each file is sent in its own query so that its ServerRelativeUrl is loaded
                    // before the output entry is built.
                    await sp.ExecuteQueryAsync();
                    // Keys are the original attachment names, not the sanitized upload names, so
                    // two attachments with the same name leave only the last URL.
                    output.OutputDictionary[att.FileName] = sp.MakeAbsoluteUrlFromServerRelativeUrl(file.ServerRelativeUrl);
                }
            }

            // The logged count is the number of dictionary keys, so attachments with duplicate
            // names are counted once.
            WriteToLog(string.Format("{0} attachment(s) have been saved to {1}.", output.OutputDictionary.Count, Url));
            return output;
        }


    }
    #endregion SaveEmailAttachments



    #region SendEmailWithDocumentAsAttachment
    /// <summary>
    /// Action that sends one SharePoint document, found by ItemUrl, as an e-mail attachment; the
    /// SMTP and credential settings come from the stored properties.
    /// </summary>
    [WFAction(ID = "{B3A76DD9-488B-4965-9DD6-7318700F8D74}")]
    public class SendEmailWithDocumentAsAttachment : DirectActionWF<SendEmailWithDocumentAsAttachmentInput, SendEmailWithDocumentAsAttachmentOutput>
    {
        private Common.Email.EmailSender sender;

        /*Properties of Arguments*/


        public string ItemUrl { get; protected set; }


        /*Properties of Arguments*/

        public string FromEmailHeader { get; set; }

        public Collection<string> ToEmailHeader { get; set; }

        public Collection<string> CcEmailHeader { get; set; }

        /// <summary>
        /// Bcc addresses arrive as a JContainer rather than a string collection, and
        /// CommonHelper.ParseMailAddresses turns them into addresses.
        /// </summary>
        public JContainer BccEmailHeader { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        public int Priority { get; set; }


        [WFStoreProperty]
        public string TokenSharePoint
        {
            get;
            protected set;
        }

        [WFStoreProperty]
        public string TokenSPAutoLogon
        {
            get;
            protected set;
        }

        [WFStoreProperty]
        public string LoginPassSharePoint
        {
            get;
            protected set;
        }

        /// <summary>
        /// Stored settings handed unchanged to EmailSender along with the SharePoint credentials.
        /// </summary>
        [WFStoreProperty]
        public string SmtpOptions
        {
            get;
            protected set;
        }

        [WFStoreProperty]
        public string EmailDeliveryOptions
        {
            get;
            protected set;
        }

        [WFStoreProperty]
        public string Headers
        {
            get;
            protected set;
        }

        [WFStoreProperty]
        public string LoginPassEmail
        {
            get;
            protected set;
        }

        /// <summary>
        /// Copies the message parts from the input; the stored credential and SMTP properties are
        /// not set here.
        /// </summary>
        public SendEmailWithDocumentAsAttachment(SendEmailWithDocumentAsAttachmentInput input) : base (input)
        {
            ItemUrl = input.ItemUrl;
            FromEmailHeader = input.FromEmailHeader;
            ToEmailHeader = input.ToEmailHeader;
            CcEmailHeader = input.CcEmailHeader;
            BccEmailHeader = input.BccEmailHeader;
            Subject = input.Subject;
            Body = input.Body;
            Priority = input.Priority;
        }

        private void ValidateArguments()
        {
            if (string.IsNullOrWhiteSpace(ItemUrl)) { throw new ParameterEmptyException("ItemUrl"); }
        }

        protected override async Task<SendEmailWithDocumentAsAttachmentOutput> ActionBody()
        {
            ValidateArguments();
            // The sender is bound to the current web and its URL; all stored options are passed
            // through as given.
            sender = new Common.Email.EmailSender(CurrentWeb, CurrentWeb.Url, TokenSharePoint, LoginPassSharePoint, TokenSPAutoLogon,
                SmtpOptions, EmailDeliveryOptions, Headers, LoginPassEmail);
            sender.WriteToLog += WriteToLog;
            sender.WriteToServerLog += WriteToServerLog;

            // Loads the single ItemUrl document, opening a SharePoint context for each URI it
            // needs.
            var attachments = Common.Email.EmailHelper.GetAttachmentsByUrls(new[] { ItemUrl },
                uri => GetClientContextByTokenOrLoginPass(uri, TokenSharePoint, LoginPassSharePoint, TokenSPAutoLogon), WriteToLog);
            var addressFrom = sender.CreateMailAddress(FromEmailHeader);
            // ToEmailHeader must not be null, since the LINQ Select would throw an
            // ArgumentNullException.
            var addressesTo = ToEmailHeader.Select(i => sender.CreateMailAddress(i)).ToList();
            var messageSubject = CommonHelper.LogMessageSubject(Subject, Body, ToEmailHeader, CcEmailHeader, BccEmailHeader);

            // Logs in to the mail account before sending; the sender needs this order.
            sender.LoginToEmail();
            sender.InternalSendEmail(messageSubject, addressFrom, addressesTo, CommonHelper.ParseMailAddresses(CcEmailHeader, sender),
                CommonHelper.ParseMailAddresses(BccEmailHeader, sender), Subject, Body, Priority, attachments);

            return new SendEmailWithDocumentAsAttachmentOutput { Succeded = true };
        }
    }
    #endregion SendEmailWithDocumentAsAttachment


    #region SendEmailWithHttpFileAttachments
    /// <summary>
    /// Output with no extra members beyond the base WFActionOutput.
    /// </summary>
    public class SendEmailWithHttpFileAttachmentsOutput : FenmeBex.Activities.Common.WFActionOutput
    {
        public SendEmailWithHttpFileAttachmentsOutput() { }
    }
    #endregion SendEmailWithHttpFileAttachments



    #region Imput data
    #region ReceiveEmailToListItemPop

    #endregion ReceiveEmailToListItemPop

    #region SaveEmailAttachments
    /// <summary>
    /// Arguments for SaveEmailAttachments, which the constructor copies into its properties.
    /// </summary>
    public class SaveEmailAttachmentsInput : WFActionInput
    {
        public string Mask { get; set; }


        public string MimeBody { get; set; }


        public string Url { get; set; }

        public string TokenOrLoginPass { get; set; }

        public SaveEmailAttachmentsInput() { }
    }
    #endregion SaveEmailAttachments
    #region SendEmailWithDocumentAsAttachment
    /// <summary>
    /// Arguments for SendEmailWithDocumentAsAttachment; ItemUrl names the document that is
    /// attached.
    /// </summary>
    public class SendEmailWithDocumentAsAttachmentInput : WFActionInput
    {
        public string FromEmailHeader { get; set; }

        public Collection<string> ToEmailHeader { get; set; }

        public Collection<string> CcEmailHeader { get; set; }

        public JContainer BccEmailHeader { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        public int Priority { get; set; }


        public string ItemUrl { get; set; }
    }
    #endregion SendEmailWithDocumentAsAttachment
    #region SendEmailWithHttpFileAttachments
    /// <summary>
    /// Input shape with Bcc as a JContainer like the other send action, and attachments given as
    /// one AttachmentFiles string.
    /// </summary>
    public class SendEmailWithHttpFileAttachmentsInput : WFActionInput
    {
        public string FromEmailHeader { get; set; }

        public Collection<string> ToEmailHeader { get; set; }

        public Collection<string> CcEmailHeader { get; set; }

        public JContainer BccEmailHeader { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        public int Priority { get; set; }

        public string AttachmentFiles { get; set; }
    }
    #endregion SendEmailWithHttpFileAttachments
    #endregion Imput data


    #region Output data
    #region ReceiveEmailToListItemPop

    #endregion ReceiveEmailToListItemPop

    #region SaveEmailAttachments
    public class SaveEmailAttachmentsOutput : WFActionOutput
    {

        /// <summary>
        /// Keyed by the original attachment file name, with the absolute URL of the saved file as
        /// the value.
        /// </summary>
        public Dictionary<string, object> OutputDictionary { get; set; }
    }
    #endregion SaveEmailAttachments
    #region SendEmailWithDocumentAsAttachment
    /// <summary>
    /// Output with no members of its own; success is reported through the base type's Succeded
    /// flag.
    /// </summary>
    public class SendEmailWithDocumentAsAttachmentOutput : WFActionOutput
    {
        
    }
    #endregion SendEmailWithDocumentAsAttachment
    #region SendEmailWithHttpFileAttachments

    #endregion SendEmailWithHttpFileAttachments
    #endregion Output data
}

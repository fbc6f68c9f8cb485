/*
 * Reads mail over IMAP and turns each message into a new SharePoint list item, copying header and
 * body values into matching columns, optionally uploading inline images to a folder and adding
 * attachments. ActionBody builds the SharePoint wrapper, records its credentials, validates the
 * inline folder, then splits TokenOrLoginPass to choose an email login or an autologon token
 * before fetching mail. RecieveMail walks the fetched messages and issues separate queries for
 * each one: one to create and fill the item, one for the HTML body, and one per attachment.
 * SetFieldValue and GetFieldOrNull match values to list columns by title or internal name and skip
 * values whose type does not suit the column. The SP field is assigned only in ActionBody, so
 * ValidateArguments and RecieveMail must run after it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Web;
using FenmeBex.Activities.Common;
using WelteNo.Common;
using WelteNo.Common.Email;
using Microsoft.SharePoint.Client;

namespace WelteNo
{
    /// <summary>
    /// Workflow action that copies settings from its input in the constructor and does all remote
    /// work in ActionBody.
    /// </summary>
    [WFAction(ID = "{F1CF3E89-1E49-4F7A-9A65-84E3AB88182E}")]
    public class ReceiveEmailToListItemImap : DirectActionWF<ReceiveEmailToListItemImapInput, ReceiveEmailToListItemImapOutput>, ISPWF
    {
        public global::WelteNo.Common.Email.ImapReceiver receiver;
        private SharePoint SP;
        /// <summary>
        /// Running count of stored messages; it is returned as the output and also enforces the
        /// download limit inside RecieveMail.
        /// </summary>
        protected int messagesProcessed;

        public int IncludeAttachments { get; protected set; }
        public string ListUrl { get; protected set; }
        public string InlineFolderUrl { get; protected set; }
        public int MaxEmailsToDownload { get; set; }

        public ReceiveEmailToListItemImapInput input { get; protected set; }
        public ReceiveEmailToListItemImap(ReceiveEmailToListItemImapInput input)
            : base(input)
        {
            IncludeAttachments = input.IncludeAttachments;
            ListUrl = input.ListUrl;
            InlineFolderUrl = input.InlineFolderUrl;
            this.input = input;
            MaxEmailsToDownload = input.MaxEmailsToDownload;
            TokenOrLoginPass = input.TokenOrLoginPass;
        }

        /// <summary>
        /// Zero or negative means no limit, so null is passed to GetAllMail; for example 5 gives 5
        /// and 0 gives null.
        /// </summary>
        protected int? MaxEmails => MaxEmailsToDownload > 0 ? (int?)MaxEmailsToDownload : null;
        public string TokenOrLoginPass { get; protected set; }
        [WFStoreProperty]
        public string LoginPassEmail { get; protected set; }
        [WFStoreProperty]
        public string TokenSharePoint { get; protected set; }
        [WFStoreProperty]
        public string TokenSPAutoLogon { get; protected set; }
        [WFStoreProperty]
        public string LoginPassSharePoint { get; protected set; }
        /// <summary>
        /// Relies on SP already being set; the folder is checked only when a URL is given, and a
        /// null lookup result throws ParameterException.
        /// </summary>
        public void ValidateArguments()
        {
            if (!String.IsNullOrWhiteSpace(InlineFolderUrl))
                if (SP.GetFolderByAbsoluteUrl(InlineFolderUrl) == null)
                    throw new ParameterException("Folder Url is invalid: " + InlineFolderUrl);
        }

        protected override async Task<ReceiveEmailToListItemImapOutput> ActionBody()
        {
            // SP has to exist before ValidateArguments and every later list, folder and user call.
            SP = new SharePoint(GetClientContextByTokenOrLoginPass(TargetUri, this, null));
            if (SP.HasCredentials)
                LoginPassSharePoint = SP.LoginPass;
            ValidateArguments();

            var output = new ReceiveEmailToListItemImapOutput();

            // recieve mail, add to list
            string[] tokens = TokenOrLoginPass.Split('/');
            // For example "abc/box" gives tokens "abc" and "box", so the account is "box"; a value
            // with no slash keeps the fixed default account name.
            var account = tokens.Length > 1 ? tokens[1] : "posteingang";
            // With a slash, the first part is kept as the SharePoint token and used to look up the
            // autologon token.
            if (tokens.Length > 1)
            {
                TokenSharePoint = tokens[0];
                TokenSPAutoLogon = SPAutologon.GetAutoLogonToken(tokens[0], account);
            }
            else if (TokenOrLoginPass.Contains("."))
            {
                TokenSPAutoLogon = SPAutologon.GetAutoLogonToken(TokenOrLoginPass, account);
                if (TokenSPAutoLogon == null)
                {
                    LoginPassEmail = TokenOrLoginPass;
                }
                else
                {
                    TokenSharePoint = TokenOrLoginPass;
                }
            }

            // Mail is fetched only when an email login or an autologon token was found.
            if (LoginPassEmail != null || TokenSPAutoLogon != null)
                RecieveMail((receiver = new ImapReceiver(input.Server, LoginPassEmail, input.SecureConnection)).GetAllMail(MaxEmails));

            output.MessagesProcessed = messagesProcessed;
            return output;
        }

        public void RecieveMail(EmailHelper.MessageInfoCollection messages)
        {
            if (messages == null || messages.Count == 0)
                return;

            // The list is loaded together with its Fields, which lets GetFieldOrNull scan the
            // columns without another round trip.
            List list = SP.GetListByUrl(ListUrl, l => l.Fields);

            foreach (var msg in messages)
            {
                // Messages whose content has not been fetched yet are downloaded before their
                // fields are read.
                if (msg.NeedDownload)
                    receiver.DownloadMessage(msg, true);

                var subject = !String.IsNullOrEmpty(msg.Subject) ? msg.Subject : "No subject";

                ListItem item = null;
                // The sender lookup runs outside the batch below; a missing user becomes null, and
                // SetFieldValue skips null values.
                var fromUser = GetUserOrNull(msg.SenderAddress);

                // The item is created and its plain fields are set in one query; the captured item
                // variable is reused by the later queries.
                SP.NewQuery().ExecuteQuery(() =>
                {
                    item = list.AddItem(new ListItemCreationInformation { LeafName = subject });
                    SetFieldValue(list, item, EmailHelper.KnownFields.Title, subject);
                    SetFieldValue(list, item, EmailHelper.KnownFields.Importance, msg.Importance);
                    SetFieldValue(list, item, EmailHelper.KnownFields.FromName, msg.FromName);
                    SetFieldValue(list, item, EmailHelper.KnownFields.FromUser, fromUser);
                    SetFieldValue(list, item, EmailHelper.KnownFields.FromAddress, msg.FromEmail);
                    SetFieldValue(list, item, EmailHelper.KnownFields.TextBody, msg.BodyText);
                    SetFieldValue(list, item, EmailHelper.KnownFields.ToAsString, msg.ToAsString);
                    SetFieldValue(list, item, EmailHelper.KnownFields.CCString, msg.CcAsString);
                    SetFieldValue(list, item, EmailHelper.KnownFields.ReplyToString, msg.ReplyTo);
                    SetFieldValue(list, item, EmailHelper.KnownFields.MailHeaders, msg.Headers);
                    SetFieldValue(list, item, EmailHelper.KnownFields.Date, msg.DateSent);
                    item.Update();
                });
                // The HTML body is set in its own query because SetHtmlBody may upload inline
                // images and run queries of its own first.
                SP.NewQuery().ExecuteQuery(() =>
                {
                    SetHtmlBody(list, item, msg, InlineFolderUrl);
                    item.Update();
                });

                // Numbers the fallback names, so two rejected attachments of one message become
                // InvalidFileName1 and InvalidFileName2, each keeping its original extension.
                int inv = 0;
                if (IncludeAttachments != 0)
                    foreach (var kvp in msg.Attachments)
                        if (kvp.Value != null && kvp.Value.Length > 0)
                        {
                            try
                            {
                                SP.NewQuery().ExecuteQuery(() =>
                                {
                                    AttachmentCreationInformation attachment = new AttachmentCreationInformation();
                                    attachment.ContentStream = new MemoryStream(kvp.Value);
                                    attachment.FileName = SP.ReplaceInvalidFilenameChars(kvp.Key);
                                    item.AttachmentFiles.Add(attachment);
                                    SP.cnt.Load(item);
                                });
                            }
                            catch
                            {
                                // Any exception from the first upload leads to a second attempt
                                // under a generated name.
                                inv++;
                                SP.NewQuery().ExecuteQuery(() =>
                                {
                                    AttachmentCreationInformation attachment = new AttachmentCreationInformation();
                                    attachment.ContentStream = new MemoryStream(kvp.Value);
                                    attachment.FileName = "InvalidFileName" + inv.ToString() + Path.GetExtension(kvp.Key);
                                    item.AttachmentFiles.Add(attachment);
                                    SP.cnt.Load(item);
                                });
                            }
                        }

                // Cleanup runs only after the attachments have been uploaded from the message
                // contents.
                msg.CleanUp();
                messagesProcessed++;

                // The limit is checked after a message is stored, so with a limit of 3 the loop
                // ends right after the third message.
                if (MaxEmails.HasValue && messagesProcessed >= MaxEmails.Value)
                    break;
            }
        }

        /// <summary>
        /// Only HweItemNotFoundException is turned into null; any other failure of the lookup
        /// propagates.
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
        /// Null values and unknown columns are ignored silently, numbers go straight into Number
        /// columns, and mismatched types or multi-line text aimed at single-line columns are logged
        /// and skipped instead of thrown.
        /// </summary>
        private void SetFieldValue(List list, ListItem item, string fieldName, object value)
        {
            if (value == null)
                return;

            var type = value.GetType();

            // list item properties can be set only by field internal name
            // so we have to lookup it first
            var field = GetFieldOrNull(list, fieldName);

            if (field == null)
                return;

            // Item values must be keyed by internal name even when the match was made on the
            // title.
            fieldName = field.InternalName;
            var bKind = field.FieldTypeKind;

            if (type == typeof(User) && field.Equals(FieldType.User))
            {
                item[fieldName] = value;
                return;
            }

            // Number columns accept these numeric types directly, before the general compatibility
            // check.
            if (bKind.Equals(FieldType.Number) && (type == typeof(uint) || type == typeof(int) || type == typeof(float) || type == typeof(byte)))
            {
                item[fieldName] = value;
                return;
            }
            // EmailHelper.check decides whether the value type suits the column kind; a mismatch
            // leaves the column unchanged.
            if (!EmailHelper.check(type, bKind))
            {
                WriteToLog($"Field '{fieldName}' should have data type '{field.TypeAsString}' instead of '{value.GetType().FullName}'. Field's value was not modified.");
                return;
            }

            // A string holding Environment.NewLine is refused for a single-line text column rather
            // than being stored.
            if (type == typeof(string) && field is FieldText && (value as string).Contains(Environment.NewLine))
            {
                WriteToLog($"Column '{fieldName}' should have type 'Multiple Lines of Text' instead of 'Single Line of Text'. Field's value was not modified.");
                return;
            }


            item[fieldName] = value;
        }

        /// <summary>
        /// Returns the first column, in list.Fields order, whose title or internal name equals
        /// fieldName ignoring case, or null when none does.
        /// </summary>
        private static Field GetFieldOrNull(List list, string fieldName)
        {
            Field field = null;
            foreach (var f in list.Fields)
            {
                if (f.Title.Equals(fieldName, StringComparison.OrdinalIgnoreCase)
                    || f.InternalName.Equals(fieldName, StringComparison.OrdinalIgnoreCase))
                {
                    field = f;
                    break;
                }
            }
            return field;
        }

        private void SetHtmlBody(List list, ListItem item, EmailHelper.MessageInfo mi, string InlineFolderUrl)
        {
            // Without an inline folder the raw HTML is stored unchanged and cid references are
            // left as they are.
            if (string.IsNullOrEmpty(InlineFolderUrl))
            {
                SetFieldValue(list, item, EmailHelper.KnownFields.Description, mi.BodyHtml);
                return;
            }

            var bodyField = GetFieldOrNull(list, EmailHelper.KnownFields.Description);
            if (bodyField != null)
            {
                var inlineFolder = SP.GetFolderByAbsoluteUrl(InlineFolderUrl);
                // Only Note, File and Text column kinds accept the rewritten HTML; any other kind
                // is logged and the body is not set.
                if (!bodyField.FieldTypeKind.Equals(FieldType.Note)
                    && !bodyField.FieldTypeKind.Equals(FieldType.File)
                    && !bodyField.FieldTypeKind.Equals(FieldType.Text))
                {
                    WriteToLog($"Field '{EmailHelper.KnownFields.Description}' should have data type '{bodyField.TypeAsString}' instead of '{typeof(string).ToString()}'. Field's value was not modified.");
                    return;
                }

                var html = mi.BodyHtml;
                foreach (var inlineImage in mi.InlineImages)
                {
                    // For example a ContentId of img1 gives the mask cid:img1.
                    var imgctrlMask = string.Format("cid:{0}", inlineImage.Key.ContentId);

                    // Images that the HTML does not reference are not uploaded.
                    if (html.IndexOf(imgctrlMask, 0, StringComparison.CurrentCultureIgnoreCase) >= 0)
                    {
                        var fileName = inlineImage.Key.FileName;

                        // An image without a file name gets a 32-digit hexadecimal GUID as its
                        // name.
                        if (string.IsNullOrEmpty(fileName))
                            fileName = Guid.NewGuid().ToString("N");

                        // Characters not allowed in file names become underscores.
                        foreach (var ic in Path.GetInvalidFileNameChars())
                            fileName = fileName.Replace(ic, '_');

                        string imgUrl = inlineFolder.ServerRelativeUrl.TrimEnd('/') + "/" + fileName;

                        // A successful lookup means the file already exists, so a GUID suffix is
                        // added, for example logo.png becomes logo_<guid>.png; the not-found
                        // exception keeps the first URL.
                        try
                        {
                            var f = SP.GetFileByUrl(imgUrl);
                            /* if file already exists then rename it, append a newguid */
                            imgUrl = inlineFolder.ServerRelativeUrl.TrimEnd('/') + "/" + Path.GetFileNameWithoutExtension(fileName) + "_" +
                                     Guid.NewGuid().ToString("N") + Path.GetExtension(fileName);
                        }
                        catch (HweItemNotFoundException)
                        {
                            /* ok we get here */
                        }

                        FileCreationInformation info = new FileCreationInformation();
                        // Overwrite is set, so an upload to an existing URL replaces that file
                        // instead of failing.
                        info.Overwrite = true;
                        info.Url = imgUrl;
                        info.Content = inlineImage.Value;

                        SP.NewQuery().ExecuteQuery(() =>
                        {
                            inlineFolder.Files.Add(info);
                        });

                        // The cid reference is replaced by the URL-path-encoded server-relative
                        // URL of the uploaded image.
                        html = EmailHelper.Replace(html, imgctrlMask, HttpUtility.UrlPathEncode(imgUrl), StringComparison.CurrentCultureIgnoreCase);
                    }
                }

                // The rewritten HTML goes through the same type checks as every other field.
                SetFieldValue(list, item, EmailHelper.KnownFields.Description, html);
                return;
            }

            // No column issue
            SetFieldValue(list, item, EmailHelper.KnownFields.Description, mi.BodyHtml);
        }

    }
    /// <summary>
    /// Settings bag with the same property names as those the IMAP action copies from its own input
    /// type.
    /// </summary>
    public class ReceiveEmailToListItemPopInput : WFActionInput
    {
        public string Server { get; set; }
        public int SecureConnection { get; set; }
        public int IncludeAttachments { get; set; }
        public string ListUrl { get; set; }
        public string InlineFolderUrl { get; set; }
        public int MaxEmailsToDownload { get; set; }
        public string TokenOrLoginPass { get; set; }
    }
    /// <summary>
    /// Output type with no members of its own.
    /// </summary>
    public class ReceiveEmailToListItemPopOutput : WFActionOutput { }
}

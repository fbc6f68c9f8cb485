/*
 * Helpers for e-mail handled through Rebex.Mail and SharePoint client objects. ParseMessage turns
 * a raw message stream into a MailMessage, and MessageInfo.ExtractProperies takes that message in.
 * MessageInfo then keeps the message and reads bodies, headers, addresses, ordinary attachments
 * and inline images from it on demand until CleanUp drops it; its Mark methods set download and
 * delete flags. The other static members parse "host:port" strings and replace text with a chosen
 * string comparison. They also fetch SharePoint files by URL as EmailSender attachments, resolve
 * document URLs against the current site, parse "Name: value" header lines and match a value's
 * type to a SharePoint field type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Rebex.Net;
using Rebex.Security.Certificates;
using Rebex.Mail;
using System.IO;
using Rebex.Mime.Headers;
using Microsoft.SharePoint.Client;
using Rebex.Mime;
using System.Drawing.Imaging;
using System.Text.RegularExpressions;
using Attachment = Rebex.Mail.Attachment;

namespace WelteNo.Common.Email
{
    using SharePoint = global::WelteNo.SharePoint;

    public static class EmailHelper
    {


        /// <summary>
        /// Global regex instance to validate server address.
        /// </summary>
        private static Regex parseServerName = new Regex(@"^(?<host>(\d|\.|\:|\S)*)\:(?<port>(\d)+)",
            RegexOptions.Compiled);

        /// <summary>
        /// Try to parse server address and port.
        /// </summary>
        public static bool TryParseServerAddress(string serverAddress, out string host, out int port)
        {
            // Both outputs are reset first, so every failed parse reports port -1, and host stays
            // null unless the pattern itself matched.
            host = null;
            port = -1;

            // The host group is greedy and may contain colons, so the split falls at the last
            // colon that is followed by digits: "a:b:25" gives host "a:b" and port "25", and
            // "smtp.local:25" gives host "smtp.local". A null serverAddress makes Match throw
            // ArgumentNullException.
            var m = parseServerName.Match(serverAddress);
            if (m.Success && m.Groups["host"].Captures.Count == 1 &&
                m.Groups["port"].Captures.Count == 1)
            {
                host = m.Groups["host"].Captures[0].Value;
                int parsedPort;
                // A digit run too long for Int32, such as 99999999999, fails here. The method then
                // returns false with host already assigned but port still -1.
                if (Int32.TryParse(m.Groups["port"].Captures[0].Value, out parsedPort))
                {
                    port = parsedPort;
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Copies the caller's stream from its start into a separate MemoryStream and loads that
        /// copy, so Load reads the copy rather than the caller's stream. MessageInfo later reads
        /// its headers, bodies and attachments from the returned message.
        /// </summary>
        public static MailMessage ParseMessage(MemoryStream messageStream)
        {
            MemoryStream ms = new MemoryStream();

            messageStream.Seek(0, SeekOrigin.Begin);
            messageStream.WriteTo(ms);
            ms.Seek(0, SeekOrigin.Begin);

            var message = new MailMessage();
            // The options are combined before Load so they apply while the message is parsed; the
            // |= keeps whatever options the new MailMessage already has.
            message.Options |= MimeOptions.UnknownHeadersInMessage | MimeOptions.UnknownHeadersInPart | MimeOptions.LoadMessageUnparsedHeaders;

            message.Load(ms);
            return message;
        }

        /// <summary>
        /// Tells whether valueType is the CLR type used for a SharePoint field type: Number maps to
        /// double, Text, File and Note to string, User to the client User class, and DateTime to
        /// DateTime. Any other field type leaves t null, and Equals(null) returns false. For
        /// example, check(typeof(int), FieldType.Number) is false because only double matches.
        /// </summary>
        public static bool check(Type valueType, FieldType tp)
        {
            Type t = null;

            if (tp.Equals(FieldType.Number))
            {
                t = typeof(double);
            }

            if (tp.Equals(FieldType.Text) || tp.Equals(FieldType.File) || tp.Equals(FieldType.Note))
            {
                t = typeof(string);
            }

            if (tp.Equals(FieldType.User))
            {
                t = typeof(User);
            }

            if (tp.Equals(FieldType.DateTime))
            {
                t = typeof(DateTime);
            }

            return valueType.Equals(t);
        }

        /// <summary>
        /// Wraps one message. It carries flags for a mailbox pass plus views over the MailMessage
        /// handed to ExtractProperies. Sender, SenderAddress, Subject, Recipients, Importance and
        /// DateSent are copied at extraction and survive CleanUp. The other text properties read
        /// _mailMessage on every access and throw InvalidOperationException before extraction or
        /// after CleanUp.
        /// </summary>
        public class MessageInfo
        {
            /// <summary>
            /// The four flags start false in the constructor. Only the Mark methods change them,
            /// each to true, and nothing here sets one back to false.
            /// </summary>
            public bool NeedDownload { get; private set; }
            public bool Downloaded { get; private set; }
            public bool NeedDelete { get; private set; }
            public bool Deleted { get; private set; }

            public int SequenceNumber;
            public string Sender { get; private set; }
            public string SenderAddress { get; private set; }
            public string Recipients { get; private set; }
            public string Subject { get; private set; }

            /// <summary>
            /// Falls back to the plain-text body when no HTML body exists, and returns empty when
            /// the message has neither.
            /// </summary>
            public string BodyHtml
            {
                get
                {
                    if (_mailMessage == null)
                        throw new InvalidOperationException("MailMessage object cannot be null");
                    if (_mailMessage.HasBodyHtml)
                        return _mailMessage.BodyHtml;
                    if (_mailMessage.HasBodyText)
                        return _mailMessage.BodyText;
                    return String.Empty;
                }
            }

            public string BodyText
            {
                get
                {
                    if (_mailMessage == null)
                        throw new InvalidOperationException("MailMessage object cannot be null");
                    if (_mailMessage.HasBodyText)
                        return _mailMessage.BodyText;
                    return String.Empty;
                }
            }

            public long Length;

            public string MimeBody
            {
                get
                {
                    if (_mailMessage == null)
                        throw new InvalidOperationException("MailMessage object cannot be null");
                    // Serialises the whole message as MIME and decodes the bytes with the
                    // platform's default encoding.
                    using (MemoryStream ms = new MemoryStream())
                    {
                        _mailMessage.Save(ms);
                        return System.Text.Encoding.Default.GetString(ms.ToArray());
                    }
                }
            }

            public string Headers
            {
                get
                {
                    if (_mailMessage == null)
                        throw new InvalidOperationException("MailMessage object cannot be null");
                    StringBuilder result = new StringBuilder();
                    // Each header's ToString form goes on its own line, in the order the
                    // collection yields them.
                    foreach (var mimeHeader in _mailMessage.Headers)
                    {
                        result.AppendLine(mimeHeader.ToString());
                    }
                    return result.ToString();
                }
            }

            public string FromEmail
            {
                get
                {
                    if (_mailMessage == null)
                        throw new InvalidOperationException("MailMessage object cannot be null");
                    if (_mailMessage.From.Count == 0)
                        return String.Empty;
                    return _mailMessage.From[0].Address;
                }
            }

            public string FromName
            {
                get
                {
                    if (_mailMessage == null)
                        throw new InvalidOperationException("MailMessage object cannot be null");
                    if (_mailMessage.From.Count == 0)
                        return String.Empty;
                    return _mailMessage.From[0].DisplayName;
                }
            }

            /// <summary>
            /// Joins each To entry's string form with ';' and no space, so two addresses give
            /// "a;b"; TrimEnd drops the trailing separator.
            /// </summary>
            public string ToAsString
            {
                get
                {
                    if (_mailMessage == null)
                        throw new InvalidOperationException("MailMessage object cannot be null");
                    if (_mailMessage.To.Count == 0)
                        return String.Empty;
                    StringBuilder sb = new StringBuilder();
                    foreach (var to in _mailMessage.To)
                    {
                        sb.Append(to.ToString());
                        sb.Append(";");
                    }
                    return sb.ToString().TrimEnd(';');
                }
            }

            /// <summary>
            /// Same joining as ToAsString, over CC.
            /// </summary>
            public string CcAsString
            {
                get
                {
                    if (_mailMessage == null)
                        throw new InvalidOperationException("MailMessage object cannot be null");
                    if (_mailMessage.CC.Count == 0)
                        return String.Empty;
                    StringBuilder sb = new StringBuilder();
                    foreach (var cc in _mailMessage.CC)
                    {
                        sb.Append(cc.ToString());
                        sb.Append(";");
                    }
                    return sb.ToString().TrimEnd(';');
                }
            }

            /// <summary>
            /// Same joining as ToAsString, over Reply-To.
            /// </summary>
            public string ReplyTo
            {
                get
                {
                    if (_mailMessage == null)
                        throw new InvalidOperationException("MailMessage object cannot be null");
                    if (_mailMessage.ReplyTo.Count == 0)
                        return string.Empty;
                    StringBuilder sb = new StringBuilder();
                    foreach (var cc in _mailMessage.ReplyTo)
                    {
                        sb.Append(cc.ToString());
                        sb.Append(";");
                    }
                    return sb.ToString().TrimEnd(';');
                }
            }

            public string Importance { get; private set; }
            public DateTime DateSent { get; private set; }


            public MessageInfo()
            {
                this.NeedDownload = this.NeedDelete = false;
                this.Deleted = this.Downloaded = false;
            }

            /// <summary>
            /// Drops the message reference. The copied summary properties stay readable, but the
            /// other text properties then throw InvalidOperationException. Attachments and
            /// InlineImages use _mailMessage without a check.
            /// </summary>
            public void CleanUp()
            {
                _mailMessage = null;
            }

            public void MarkToDownload()
            {
                this.NeedDownload = true;
            }

            public void MarkToDelete()
            {
                this.NeedDelete = true;
            }

            public void MarkDownloaded()
            {
                this.Downloaded = true;
            }

            public void MarkDeleted()
            {
                this.Deleted = true;
            }

            /// <summary>
            /// Stores the message for the on-demand properties and copies the summary fields.
            /// Sender is the first From entry's full string form, while SenderAddress is only its
            /// address; both stay null when From is empty. Recipients lists To, then CC, then Bcc,
            /// each entry followed by "; ", and the trailing separator is trimmed at the end. For
            /// example, To a and CC b give "a; b".
            /// </summary>
            public void ExtractProperies(MailMessage message)
            {
                _mailMessage = message;

                if (message.From != null && message.From.Count > 0)
                    this.Sender = message.From[0].ToString();

                if (message.From != null && message.From.Count > 0)
                    this.SenderAddress = message.From[0].Address;

                this.Subject = message.Subject;

                StringBuilder recipients = new StringBuilder();

                if (message.To != null)
                    foreach (var recipient in message.To)
                        recipients.AppendFormat("{0}; ", recipient);

                if (message.CC != null)
                    foreach (var recipient in message.CC)
                        recipients.AppendFormat("{0}; ", recipient);

                if (message.Bcc != null)
                    foreach (var recipient in message.Bcc)
                        recipients.AppendFormat("{0}; ", recipient);

                // Low and High keep their names; every other priority value reads as "Normal".
                switch (message.Priority)
                {
                    case MailPriority.Low:
                        this.Importance = "Low";
                        break;

                    case MailPriority.High:
                        this.Importance = "High";
                        break;

                    default:
                        this.Importance = "Normal";
                        break;
                }

                // A missing Date gives DateTime.MinValue; otherwise the sent time is converted to
                // local time.
                this.DateSent = message.Date != null ? message.Date.LocalTime : DateTime.MinValue;

                this.Recipients = recipients.ToString().TrimEnd(';', ' ');
            }

            protected MailMessage _mailMessage;

            /// <summary>
            /// Picks a file name for an attachment or linked resource. The Content-Disposition
            /// filename comes first, then the Content-Type parameters, and a random GUID is the
            /// last resort. When the chosen name has no extension and the media type is one of the
            /// listed ones, a matching extension is appended: an unnamed image/png part becomes
            /// "&lt;guid&gt;.png". Other media types leave the name as it is.
            /// </summary>
            public static string GetAttachmentName(AttachmentBase attach)
            {
                string name = String.Empty;
                if (attach.ContentDisposition != null && !string.IsNullOrWhiteSpace(attach.ContentDisposition.FileName))
                    name = attach.ContentDisposition.FileName;
                if (string.IsNullOrWhiteSpace(name))
                    if (attach.ContentType != null && attach.ContentType.Parameters != null)
                    {
                        string parameterValue = attach.ContentType.Parameters["filename"];
                        if (!string.IsNullOrWhiteSpace(parameterValue))
                            name = parameterValue;
                        // Read after "filename", so when both parameters are non-blank, "name"
                        // wins.
                        parameterValue = attach.ContentType.Parameters["name"];
                        if (!string.IsNullOrWhiteSpace(parameterValue))
                            name = parameterValue;
                    }

                // Reached only when no header gave a non-blank name; the "N" format yields 32 hex
                // digits without hyphens.
                if (String.IsNullOrEmpty(name))
                    name = Guid.NewGuid().ToString("N");

                string ext = Path.GetExtension(name);
                if (!String.IsNullOrEmpty(attach.MediaType) && String.IsNullOrEmpty(ext))
                    switch (attach.MediaType)
                    {
                        case "image/jpg":
                        case "image/jpeg": return name + ".jpg";
                        case "image/png": return name + ".png";
                        case "image/gif": return name + ".gif";
                        case "text/plain": return name + ".txt";
                        case "application/pdf": return name + ".pdf";
                        case "application/zip": return name + ".zip";
                        case "text/html": return name + ".html";
                    }

                return name;
            }


            /// <summary>
            /// Built anew on each read: ordinary attachments keyed by file name, with their content
            /// bytes. Embedded messages and parts whose Content-Disposition says inline are
            /// skipped, and a part without Content-Disposition counts as ordinary. ExtractProperies
            /// must have run first.
            /// </summary>
            public Dictionary<string, byte[]> Attachments
            {
                get
                {
                    Dictionary<string, byte[]> result = new Dictionary<String, byte[]>();
                    foreach (Attachment attachment in _mailMessage.Attachments)
                    {
                        if (attachment.ContentMessage != null)
                            continue;
                        if (attachment.ContentDisposition != null)
                            if (attachment.ContentDisposition.Inline)
                                continue;

                        using (Stream attch = attachment.GetContentStream())
                            using (MemoryStream ms = new MemoryStream())
                            {
                                attch.CopyTo(ms);
                                string fn = attachment.FileName;
                                if (string.IsNullOrWhiteSpace(fn))
                                {
                                    fn = GetAttachmentName(attachment);
                                }
                                // A duplicate name gets a counter before the extension: a second
                                // "report.pdf" becomes "report (1).pdf" and a third "report
                                // (2).pdf". With no dot, or only a leading one (dot index 0), the
                                // counter goes at the end, so ".profile" becomes ".profile (1)".
                                string key = fn;
                                for (int i = 1; result.ContainsKey(key); i++)
                                {
                                    int dot = fn.LastIndexOf('.');
                                    key = dot > 0 ? fn.Substring(0, dot) + " (" + i + ")" + fn.Substring(dot) : fn + " (" + i + ")";
                                }
                                result.Add(key, ms.ToArray());
                            }
                    }

                    return result;
                }
            }

            /// <summary>
            /// Collects parts that carry a non-blank Content-ID, first from attachments and then
            /// from linked resources. Embedded messages and parts whose disposition is not inline
            /// are skipped. A part with no Content-Disposition passes this inline test just as it
            /// passes the non-inline test in Attachments, so with a Content-ID it appears in both.
            /// Keys are new InlineImageInfo objects, which don't override equality, so Add never
            /// collides on repeated Content-IDs.
            /// </summary>
            public Dictionary<InlineImageInfo, byte[]> InlineImages
            {
                get
                {
                    Dictionary<InlineImageInfo, byte[]> result = new Dictionary<InlineImageInfo, byte[]>();
                    foreach (Attachment attachment in _mailMessage.Attachments)
                    {
                        if (attachment.ContentMessage != null)
                            continue;
                        if (attachment.ContentDisposition != null)
                            if (!attachment.ContentDisposition.Inline)
                                continue;

                        if (attachment.ContentId != null)
                            if (!string.IsNullOrWhiteSpace(attachment.ContentId.Id))
                            {
                                using (Stream attch = attachment.GetContentStream())
                                    using (MemoryStream ms = new MemoryStream())
                                    {
                                        attch.CopyTo(ms);
                                        result.Add(new InlineImageInfo(attachment), ms.ToArray());
                                    }
                            }
                    }

                    // Linked resources come after attachments; each needs a non-blank Content-ID,
                    // which the InlineImageInfo constructor reads.
                    foreach (LinkedResource att in _mailMessage.Resources)
                        if (att.ContentId != null)
                            if (!string.IsNullOrWhiteSpace(att.ContentId.Id))
                            {
                                using (Stream attch = att.GetContentStream())
                                    using (MemoryStream ms = new MemoryStream())
                                    {
                                        attch.CopyTo(ms);
                                        result.Add(new InlineImageInfo(att), ms.ToArray());
                                    }
                            }


                    return result;
                }
            }
        }

        /// <summary>
        /// Key describing one inline part by file name and Content-ID value. The attachment
        /// constructor takes FileName as it is, possibly blank, while the linked-resource one
        /// derives a name through GetAttachmentName. Both read ContentId.Id, so the part must have
        /// a Content-ID.
        /// </summary>
        public class InlineImageInfo
        {
            public InlineImageInfo(string filename, string contentId)
            {
                this.FileName = filename;
                this.ContentId = contentId;
            }

            public InlineImageInfo(Attachment attachment):this(attachment.FileName, attachment.ContentId.Id)
            {
            }

            public InlineImageInfo(LinkedResource attachment)
            {
                this.ContentId = attachment.ContentId.Id;
                this.FileName = MessageInfo.GetAttachmentName(attachment);
            }


            public string FileName { get; private set; }
            public string ContentId { get; private set; }
        }

        /// <summary>
        /// Same key and value types as the InlineImages result, with no added members.
        /// </summary>
        public class InlineImageCollection : Dictionary<InlineImageInfo, byte[]>
        {

        }

        /// <summary>
        /// A list of MessageInfo with no added members.
        /// </summary>
        public class MessageInfoCollection : List<MessageInfo>
        {
        }

        public enum SecureConnectionType
        {
            None,
            Ssl,
        };

        public enum BodyEnumeration { Html, Text, Mime };

        /// <summary>
        /// String keys for field names. Note that ToAsString holds "ToString", not its own member
        /// name.
        /// </summary>
        public static class KnownFields
        {
            public static readonly String Title = "Title";
            public static readonly String Importance = "Importance";
            public static readonly String Description = "Description";

            public static readonly String FromName = "FromName";
            public static readonly String FromUser = "FromUser";
            public static readonly String FromAddress = "FromAddress";
            public static readonly String TextBody = "TextBody";

            public static readonly String ToAsString = "ToString";
            public static readonly String CCString = "CCString";
            public static readonly String ReplyToString = "ReplyToString";
            public static readonly String MailHeaders = "MailHeaders";

            public static readonly String Date = "Date";
        }


        /// <summary>
        /// Replaces every occurrence of pattern under the given comparison. For example,
        /// OrdinalIgnoreCase turns "aAa" with pattern "a" and replacement "b" into "bbb".
        /// </summary>
        public static string Replace(string original, string pattern, string replacement, StringComparison comparisonType)
        {
            return Replace(original, pattern, replacement, comparisonType, -1);
        }

        /// <summary>
        /// Scans left to right for non-overlapping matches and copies the text between them, so
        /// "aaa" with pattern "aa" gives the replacement followed by "a". A null original gives
        /// null, and a null, empty or whitespace-only pattern returns original unchanged. A null
        /// replacement appends nothing, which removes each match.
        /// </summary>
        private static string Replace(string original, string pattern, string replacement, StringComparison comparisonType, int stringBuilderInitialSize)
        {
            if (original == null)
            {
                return null;
            }

            if (String.IsNullOrWhiteSpace(pattern))
            {
                return original;
            }

            int lenPattern = pattern.Length;
            int idxPattern = -1;
            int idxLast = 0;

            // A negative size means the capacity is the original's length capped at 4096; the
            // builder still grows past that as needed.
            StringBuilder result = new StringBuilder(stringBuilderInitialSize < 0 ? Math.Min(4096, original.Length) : stringBuilderInitialSize);

            while (true)
            {
                idxPattern = original.IndexOf(pattern, idxLast, comparisonType);
                if (idxPattern < 0)
                {
                    break;
                }

                result.Append(original, idxLast, idxPattern - idxLast);
                result.Append(replacement);

                // Resuming after the match keeps matches from overlapping. Because the search runs
                // over original, replacement text is never searched again.
                idxLast = idxPattern + lenPattern;
            }

            // Copies the tail after the last match, or the whole string when nothing matched.
            result.Append(original, idxLast, original.Length - idxLast);

            return result.ToString();
        }

        /// <summary>
        /// Gets the files by urls.
        /// </summary>
        /// <param name="urls">The urls to file on SharePoint. Each url string should contain encoded url.
        /// It is not recommended to use escaped urls because url escaping is an ambiguous process.</param>
        /// <param name="getContext">The callback function that should create an instance of <see cref="Microsoft.SharePoint.Client.ClientContext" /> or a derived class
        /// that has access to the specified URL.</param>
        /// <param name="writeToLog">The callback function that writes the specified message to log.</param>
        public static EmailSender.AttachmentForEmail[] GetAttachmentsByUrls(
            IEnumerable<string> urls,
            Func<Uri, ClientContext> getContext,
            Action<string> writeToLog)
        {
            // All three arguments are checked before any download starts.
            if (urls == null)
            {
                throw new ArgumentNullException(nameof(urls));
            }

            if (getContext == null)
            {
                throw new ArgumentNullException(nameof(getContext));
            }

            if (writeToLog == null)
            {
                throw new ArgumentNullException(nameof(writeToLog));
            }

            List<EmailSender.AttachmentForEmail> attachments = new List<EmailSender.AttachmentForEmail>();
            // Each URL gets its own client context and SharePoint wrapper, disposed once its file
            // is read. An exception for one URL ends the loop and no array is returned. Results
            // keep the input order.
            foreach (string url in urls)
            {
                // new Uri needs an absolute URL after trimming; a relative one throws
                // UriFormatException.
                var uri = new Uri(url.Trim());
                using (SharePoint SPAttachmentsProvider = new SharePoint(getContext(uri)))
                {
                    SPAttachmentsProvider.WriteToLog += (o, e) =>
                    {
                        writeToLog(e.Message);
                    };

                    // The attachment name is the text after the last slash of the URL string as
                    // given, with characters invalid in file names removed.
                    string fileName = FenmeBex.Activities.Common.CommonHelper.RemoveInvalidFileNameChars(Path.GetFileName(url.Trim()));

                    // Only the path part is passed; scheme and server come from the context
                    // getContext built for this URI.
                    IFileDownloadInfo file = SPAttachmentsProvider.DownloadFile(uri.AbsolutePath);

                    // The third argument is passed as an empty string.
                    attachments.Add(new EmailSender.AttachmentForEmail(file.ToMemoryStream(), fileName, ""));
                }
            }
            return attachments.ToArray();
        }

        /// <summary>
        /// A document's absolute URL: an absolute URL as it is, a server- or site-relative one against the running
        /// workflow's site.
        /// </summary>
        public static string ResolveDocUrl(string url)
        {
            // Both arguments are passed as null; the context is disposed once its Url has been
            // read.
            using (var context = FenmeBex.Activities.Common.HWE2013.ActionRequestContext.Action.GetClientContext(null, null))
            {
                return new Uri(new Uri(context.Url.TrimEnd('/') + "/"), url.Trim()).ToString();
            }
        }

        /// <summary>
        /// The custom headers that AddCustomHeadersToEmail saved: one "Name: value" a line.
        /// </summary>
        public static System.Collections.Specialized.NameValueCollection ParseHeaders(string headers)
        {
            var result = new System.Collections.Specialized.NameValueCollection();
            if (string.IsNullOrWhiteSpace(headers))
            {
                return result;
            }

            // Splitting on both CR and LF, with empty entries removed, handles CRLF, LF and CR
            // line ends alike; whitespace-only lines are skipped too.
            foreach (var line in headers.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Where(l => !string.IsNullOrWhiteSpace(l)))
            {
                // The first colon separates name from value, so "X-Tag: a:b" gives name "X-Tag"
                // and value "a:b". A line with no colon, or one starting with a colon, throws
                // ParameterException and stops the whole parse.
                var colon = line.IndexOf(':');
                if (colon <= 0)
                {
                    throw new FenmeBex.Activities.Common.ParameterException("The e-mail header '" + line + "' is not in the form 'Name: value'.");
                }

                // NameValueCollection.Add keeps repeated names: GetValues returns each value, and
                // Get joins them with commas.
                result.Add(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim());
            }

            return result;
        }
    }
}

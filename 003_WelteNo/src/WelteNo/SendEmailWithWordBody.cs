/*
 * Sends an email whose HTML body is rendered from a Word document. Body holds the document's URL:
 * ActionBody validates and resolves it, downloads the file through SharePoint using
 * TokenOrLoginPass, and converts it to HTML with OpenXmlPowerTools. During conversion each
 * embedded image is saved as an inline attachment and referenced by a cid: link. The recipients,
 * the decoded SMTP and delivery options, the stored headers, the URL-based attachments and the
 * inline images are then combined into one EmailForSend and sent. Attachments is filled during
 * ExtractHtmlBody, so GetAttachments has to run after it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using FenmeBex.Activities.Common;
using WelteNo.Common.Email;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json.Linq;
using OpenXmlPowerTools;
using File = Microsoft.SharePoint.Client.File;

namespace WelteNo
{
    [WFAction(ID = "{B0462E48-40D4-4FC0-A20C-998EAFC4283E}")]
    public class SendEmailWithWordBody : DirectActionWF<SendEmailWithWordBodyInput, SendEmailWithWordBodyOutput>, ISPWF
    {
        #region Constructors

        public SendEmailWithWordBody(SendEmailWithWordBodyInput input)
            : base(input)
        {
            // Attachments starts empty and collects the inline images that AttachImage produces
            // during conversion.
            Attachments = new List<EmailSender.AttachmentForEmail>();
            FromEmailHeader = input.FromEmailHeader;
            ToEmailHeader = input.ToEmailHeader;
            CcEmailHeader = input.CcEmailHeader;
            BccEmailHeader = input.BccEmailHeader;
            Subject = input.Subject;
            Body = input.Body;
            AttachmentFiles = input.AttachmentFiles;
            TokenOrLoginPass = input.TokenOrLoginPass;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The store properties below are not set from the input. SmtpOptions and
        /// EmailDeliveryOptions have the same names as the encoded values that SetSmtpServerOptions
        /// and SetEmailDeliveryOptions save, and they are decoded in ActionBody.
        /// </summary>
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
        /// <summary>
        /// Bcc arrives as a JSON container that is read as a dictionary. To and Cc, by contrast,
        /// are string collections that may hold semicolon-separated addresses.
        /// </summary>
        public JContainer BccEmailHeader { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public JContainer AttachmentFiles { get; set; }

        /// <summary>
        /// The same credential string is used both to download the Word document and to build
        /// client contexts for the URL attachments.
        /// </summary>
        public string TokenOrLoginPass { get; protected set; }
        /// <summary>
        /// Stays unset until ExtractHtmlBody stores the converted HTML here.
        /// </summary>
        private string EmailBody { get; set; }
        private List<EmailSender.AttachmentForEmail> Attachments { get; set; }
        #endregion

        #region Protected members

        /// <summary>
        /// Body must not be blank, and Uri.TryCreate must accept it as either a relative or an
        /// absolute URI.
        /// </summary>
        protected void ValidateArguments()
        {
            if (string.IsNullOrWhiteSpace(Body)) throw new ParameterEmptyException("Body");
            Uri documentUrl;
            if (!Uri.TryCreate(Body, UriKind.RelativeOrAbsolute, out documentUrl))
                throw new ParameterException("The specified document url is ivalid.");
        }

        protected override async Task<SendEmailWithWordBodyOutput> ActionBody()
        {
            ValidateArguments();
            {
                var emailDeliveryOptions = EmailStorePropertiesDecoder.DecodeDeliveryOptions(EmailDeliveryOptions);
                var smtpSettings = EmailStorePropertiesDecoder.DecodeSmtpOptions(SmtpOptions);

                var documentUrl = EmailHelper.ResolveDocUrl(Body);

                // The document is opened with isEditable set to false, so it is read for
                // conversion and not saved back. It is disposed as soon as EmailBody has been set.
                using (var doc = WordprocessingDocument.Open(await GetStreamAsync(documentUrl, TokenOrLoginPass), false))
                {
                    ExtractHtmlBody(doc);
                }

                // GetAttachments runs here, after ExtractHtmlBody has added the inline images, so
                // the array holds the URL attachments first and the images after them.
                // Personal-email delivery selects PassThru content; otherwise Wrapper is used.
                var email = new EmailSender.EmailForSend(smtpSettings, CredentialHelper.GetToken(LoginPassEmail),
                   FromEmailHeader, GetToEmails(ToEmailHeader), GetCc(CcEmailHeader), GetBcc(), Subject, EmailBody, GetAttachments(), EmailHelper.ParseHeaders(Headers))
                {
                    MailContentType = emailDeliveryOptions.IsSendPersonalEmail ? EmailSender.MailContentType.PassThru : EmailSender.MailContentType.Wrapper,
                    AreMacrosExpanded = emailDeliveryOptions.IsExpandMacros
                };

                EmailStorePropertiesDecoder.SetEmailToEmailAutomationInfo(email);

                // ConvertToPlainText comes from the decoded SMTP options. The conversion happens
                // after the automation info is set and before sending.
                if (smtpSettings.ConvertToPlainText)
                {
                    EmailTextConverter.Convert(email);
                }

                EmailSender.SendEmail(email);
            }

            return new SendEmailWithWordBodyOutput() { Succeded = true };
        }

        /// <summary>
        /// Returns null, not an empty collection, when BccEmailHeader cannot be read as a
        /// dictionary. Otherwise it returns the ToString of every value, without splitting on
        /// semicolons.
        /// </summary>
        private Collection<string> GetBcc()
        {
            Collection<string> bccToReturn = null;
            Dictionary<string, object> bccMails;

            if (TryGetDictionary(BccEmailHeader, out bccMails))
            {
                bccToReturn = new Collection<string>(bccMails.Select(x => x.Value.ToString()).ToList());
            }
            return bccToReturn;
        }

        /// <summary>
        /// Each entry may hold several addresses separated by semicolons. For example, ["a; b", "
        /// ;c"] splits into "a", " b", " ", "c", which trims and filters down to ["a", "b", "c"]. A
        /// null collection yields an empty one.
        /// </summary>
        private Collection<string> GetToEmails(Collection<string> toEmails)
        {
            return new Collection<string>((toEmails ?? new Collection<string>()).SelectMany(x => x.Split(';')).Select(x => x.Trim()).Where(x => x.Length > 0).ToList());
        }

        /// <summary>
        /// Cc follows exactly the same split, trim and drop-empty rules as To.
        /// </summary>
        private Collection<string> GetCc(Collection<string> ccEmails)
        {
            return GetToEmails(ccEmails);
        }

        /// <summary>
        /// The document's content, read from its site as the Office actions read one.
        /// </summary>
        private async Task<Stream> GetStreamAsync(string url, string tokenOrLoginPass)
        {
            // The URL is resolved to a file reference first, then to file information, and that
            // file's content stream is returned.
            var sp = SharePoint.Create(url, tokenOrLoginPass);
            var fileInfo = await sp.GetFileFromFileUrlAsync(await sp.GetFileByUrlAsync(url).ConfigureAwait(false)).ConfigureAwait(false);
            return await fileInfo.GetStreamAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Unnamed styles are fixed first. The conversion then fabricates CSS classes under the pt-
        /// prefix, applies no language or numbering-format restrictions, and uses AttachImage as
        /// the image callback. The resulting XML is stored as the email body string.
        /// </summary>
        private void ExtractHtmlBody(WordprocessingDocument doc)
        {
            ApplyStyleWorkaround(doc);
            var htmlConverterSettings = new WmlToHtmlConverterSettings
            {
                AdditionalCss = "body { margin: 1cm auto; max-width: 20cm; padding: 0; }",
                FabricateCssClasses = true,
                CssClassPrefix = "pt-",
                RestrictToSupportedLanguages = false,
                RestrictToSupportedNumberingFormats = false,
                ImageHandler = AttachImage
            };

            var html = WmlToHtmlConverter.ConvertToHtml(doc, htmlConverterSettings);

            EmailBody = html.ToString();
        }

        /// <summary>
        /// Each image gets a fresh 32-hex-digit id (Guid "n" format, no hyphens). The same id
        /// becomes the attachment's ContentId and the cid: value of src, and that shared id links
        /// the HTML image to its attachment.
        /// </summary>
        private XElement AttachImage(ImageInfo image)
        {
            var id = Guid.NewGuid().ToString("n");

            AddAttachment(image, id);

            var el = new XElement(XName.Get("img", ""));
            el.SetAttributeValue(XName.Get("alt", ""), image.AltText);

            // When the converter supplies a style attribute, it is copied onto the img element
            // unchanged.
            if (image.ImgStyleAttribute != null)
                el.Add(image.ImgStyleAttribute);

            el.SetAttributeValue(XName.Get("src"), "cid:" + id);

            return el;
        }

        /// <summary>
        /// PNG images stay PNG. Every other content type, for example image/gif, goes through the
        /// else branch, is re-encoded as JPEG and is labelled image/jpeg with a .jpg extension, so
        /// the name and type match the bytes written.
        /// </summary>
        private void AddAttachment(ImageInfo image, string id)
        {

            MemoryStream ms = new MemoryStream();
            string contentType = image.ContentType.ToLower();
            string extension = null;
            if (contentType == "image/png")
            {
                image.Bitmap.Save(ms, ImageFormat.Png);
                extension = ".png";
            }
            else
            {
                image.Bitmap.Save(ms, ImageFormat.Jpeg);
                contentType = "image/jpeg";
                extension = ".jpg";
            }
            // Rewinds the stream so the attachment is read from the first byte and not from the
            // end, where Save left the position.
            ms.Position = 0;

            // The file name is the id plus the chosen extension, and ContentId is the bare id that
            // the img src refers to.
            var attachment = new EmailSender.AttachmentForEmail(ms, id + extension, contentType)
            {
                ContentId = id
            };

            Attachments.Add(attachment);
        }

        /// <summary>
        /// Styles that have a name but neither StyleId nor Type get their name as StyleId, the
        /// Paragraph type and CustomStyle switched on. Styles with either field already set are
        /// left untouched.
        /// </summary>
        protected static void ApplyStyleWorkaround(WordprocessingDocument doc)
        {
            var styles = doc.MainDocumentPart.StyleDefinitionsPart.RootElement.Elements().OfType<Style>()
                .Where(s => s.StyleId == null && s.Type == null && s.StyleName != null);

            foreach (var style in styles)
            {
                var styleName = style.StyleName.Val;

                style.StyleId = new StringValue(styleName);
                style.Type = new EnumValue<StyleValues>(StyleValues.Paragraph);
                style.CustomStyle = new OnOffValue(true);
            }
        }

        #endregion

        #region Private members

        /// <summary>
        /// AttachmentFiles must be readable as a dictionary, otherwise a plain Exception is thrown.
        /// Only string values are treated as URLs and fetched with a client context built from
        /// TokenOrLoginPass; the inline images are then appended.
        /// </summary>
        protected EmailSender.AttachmentForEmail[] GetAttachments()
        {
            Dictionary<string, object> attachmentUrls;

            if (TryGetDictionary(AttachmentFiles, out attachmentUrls))
            {
                return EmailHelper.GetAttachmentsByUrls(attachmentUrls.Values.OfType<string>(), (uri) => GetClientContextByTokenOrLoginPass(uri, this, TokenOrLoginPass), WriteToLog).Concat(Attachments).ToArray();
            }
            else
            {
                throw new Exception("Invalid dictionary variable");
            }
        }

        #endregion
    }
}

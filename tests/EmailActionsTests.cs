/*
 * Tests the e-mail sending actions by pointing them at an SmtpSink, which captures each message;
 * the tests then inspect the envelope recipients and the parsed MimeKit message. Workflow makes a
 * new instance id and registers the sink's server on it. Settings made later under the same id,
 * such as custom headers, delivery options or profile properties, affect the sends made after
 * them, so the order of calls matters. Attachment and Word body tests put files into SharePoint
 * first, and the HTTP tests serve one file from a local HttpListener. The GetEmailProperty test
 * needs no server and parses a fixed MIME text.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Microsoft.SharePoint.Client;
using MimeKit;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FenmeBex.Tests
{
    public class EmailActionsTests
    {
        /// <summary>
        /// The default of 0 keeps HTML bodies; the personal-email test passes 1 and gets plain
        /// text.
        /// </summary>
        private static async Task<Guid> Workflow(SmtpSink smtp, int convertToPlainText = 0)
        {
            var instance = Guid.NewGuid();
            await Actions.Ok("SetSmtpServerOptions", new { Server = smtp.Server, SecureConnection = 0, ConvertToPlainText = convertToPlainText }, instance);
            return instance;
        }

        [Fact]
        public async Task SendEmailWithoutAttachmentsDeliversWithTheCustomHeaders()
        {
            using (var smtp = new SmtpSink())
            {
                var instance = await Workflow(smtp);
                // Headers arrive as one string, one "Name: value" per line, separated by CRLF.
                await Actions.Ok("AddCustomHeadersToEmail", new { Headers = "X-Order: 42\r\nX-Source: workflow" }, instance);
                // Bcc is a JObject keyed "0" whose single value holds two addresses joined by ';'.
                await Actions.Ok("SendEmailWithoutAttachments", new
                {
                    FromEmailHeader = "wf@contoso.test", ToEmailHeader = new[] { "bob@contoso.test" }, CcEmailHeader = new[] { "carol@contoso.test" },
                    BccEmailHeader = new JObject { ["0"] = "dave@contoso.test;erin@contoso.test" }, Subject = "Order 42", Body = "<p>Shipped</p>", Priority = 2
                }, instance);

                var (recipients, message) = smtp.Next();
                // The envelope lists the To, Cc and both Bcc addresses, while the To header still
                // holds only its one mailbox.
                Assert.Equal(new[] { "bob@contoso.test", "carol@contoso.test", "dave@contoso.test", "erin@contoso.test" }, recipients);
                Assert.Equal("wf@contoso.test", message.From.Mailboxes.Single().Address);
                Assert.Equal("bob@contoso.test", message.To.Mailboxes.Single().Address);
                Assert.Equal("Order 42", message.Subject);
                Assert.Contains("<p>Shipped</p>", message.HtmlBody);
                Assert.Equal("42", message.Headers["X-Order"]);
                Assert.Equal("workflow", message.Headers["X-Source"]);
                // Priority 2 comes out as High importance.
                Assert.Equal(MessageImportance.High, message.Importance);
            }
        }

        private static async Task<string> Document(string library, string name, string text)
        {
            // The result is the list's absolute URL plus "/" and the file name.
            var url = (string)(await Actions.Ok("CreateList", new { Title = library, TemplateName = "Document Library" }))["ListUrl"] + "/" + name;
            await Actions.Ok("CreateDocumentFromText", new { FileUrl = url, Text = text, Overwrite = 1 });
            return url;
        }

        private static void AssertAttachment(MimeMessage message, string fileName, string text)
        {
            // Single fails unless exactly one attachment is present, and the cast fails for a
            // non-text part, so both also check the attachment's type.
            var attachment = (TextPart)message.Attachments.Single();
            Assert.Equal(fileName, attachment.FileName);
            Assert.Equal(text, attachment.Text);
        }

        private static JObject Mail(string subject, object attachments)
        {
            var mail = JObject.FromObject(new { FromEmailHeader = "wf@contoso.test", ToEmailHeader = new[] { "bob@contoso.test" }, Subject = subject, Body = "See it." });
            // Merge adds the test's attachment fields, and sometimes Cc, to the common sender,
            // recipient, subject and body.
            mail.Merge(JObject.FromObject(attachments));
            return mail;
        }

        [Fact]
        public async Task SendEmailWithSharePointAttachmentsAttachesTheDocument()
        {
            var document = await Document("Mail Documents", "offer.txt", "Offer text");
            using (var smtp = new SmtpSink())
            {
                // AttachmentFiles is keyed like Bcc, with the document's absolute URL as its
                // value.
                await Actions.Ok("SendEmailWithSharePointAttachments", Mail("Offer", new { AttachmentFiles = new JObject { ["0"] = document } }), await Workflow(smtp));

                var (recipients, message) = smtp.Next();
                Assert.Equal(new[] { "bob@contoso.test" }, recipients);
                Assert.Equal("Offer", message.Subject);
                AssertAttachment(message, "offer.txt", "Offer text");
            }
        }

        [Fact]
        public async Task SendEmailWithDocumentAsAttachmentAttachesTheDocument()
        {
            var document = await Document("Mail Contracts", "contract.txt", "Contract text");
            using (var smtp = new SmtpSink())
            {
                await Actions.Ok("SendEmailWithDocumentAsAttachment", Mail("Contract", new { ItemUrl = document, CcEmailHeader = new[] { "carol@contoso.test" } }), await Workflow(smtp));
                var message = smtp.Next().Message;
                AssertAttachment(message, "contract.txt", "Contract text");
                Assert.Equal("carol@contoso.test", message.Cc.Mailboxes.Single().Address);
            }
        }

        [Fact]
        public async Task SendEmailWithListItemAttachmentsAttachesTheItemsFiles()
        {
            var document = await Document("Mail Item Sources", "plan.txt", "Plan text");
            var list = (string)(await Actions.Ok("CreateList", new { Title = "Mail Items", TemplateName = "Custom List" }))["ListUrl"];
            await Actions.Ok("CreateListItem", new { ListUrl = list, SpecifiedValues = "<Values><Value Name='Title'>Plan</Value></Values>" });
            // The attachment action takes a server-relative document path, so the absolute URL is
            // cut down to its AbsolutePath.
            await Actions.Ok("CopyDocumentToListItemAttachment", new { DocumentUrl = new Uri(document).AbsolutePath, ListItemUrl = list + "/DispForm.aspx?ID=1", OverwriteType = 0 });
            using (var smtp = new SmtpSink())
            {
                // ItemUrl addresses item 1 as the list URL plus "/1_.000", the same form as
                // MoveListItemToSubfolder's output.
                await Actions.Ok("SendEmailWithListItemAttachments", Mail("Plan", new { ItemUrl = list + "/1_.000" }), await Workflow(smtp));
                AssertAttachment(smtp.Next().Message, "plan.txt", "Plan text");
            }
        }

        [Fact]
        public async Task SendEmailWithHttpFileAttachmentsAttachesTheDownloadedFiles()
        {
            // HttpListener needs its prefix to end in '/'.
            var url = "http://127.0.0.1:" + Actions.FreePort() + "/";
            using (var server = new HttpListener())
            using (var smtp = new SmtpSink())
            {
                server.Prefixes.Add(url);
                server.Start();
                // Serves exactly one request and then closes. Awaiting served after the send makes
                // sure the request was handled and raises any exception the server task threw.
                var served = Task.Run(async () =>
                {
                    var request = await server.GetContextAsync();
                    var content = Encoding.UTF8.GetBytes("Price list");
                    request.Response.OutputStream.Write(content, 0, content.Length);
                    request.Response.Close();
                });
                // The attachment's file name is expected to be the last URL segment, prices.txt.
                await Actions.Ok("SendEmailWithHttpFileAttachments", Mail("Prices", new { AttachmentFiles = url + "prices.txt", CcEmailHeader = new[] { "carol@contoso.test" } }), await Workflow(smtp));
                await served;
                var message = smtp.Next().Message;
                AssertAttachment(message, "prices.txt", "Price list");
                Assert.Equal("carol@contoso.test", message.Cc.Mailboxes.Single().Address);
            }
        }

        [Fact]
        public async Task SendEmailWithHttpFileAttachmentsNamesTheDownloadsError()
        {
            var url = "http://127.0.0.1:" + Actions.FreePort() + "/";
            using (var server = new HttpListener())
            using (var smtp = new SmtpSink())
            {
                server.Prefixes.Add(url);
                server.Start();
                var served = Task.Run(async () =>
                {
                    var request = await server.GetContextAsync();
                    // The response is a 404 with no body.
                    request.Response.StatusCode = 404;
                    request.Response.Close();
                });
                var error = await Actions.Fails("SendEmailWithHttpFileAttachments", Mail("Prices", new { AttachmentFiles = url + "prices.txt" }), await Workflow(smtp));
                await served;
                // The download's HTTP error text comes back unchanged as the action's error.
                Assert.Equal("The remote server returned an error: (404) Not Found.", error);
            }
        }

        [Fact]
        public async Task ExpandedMacrosComeFromTheRecipientsProfile()
        {
            using (var smtp = new SmtpSink())
            {
                var instance = await Workflow(smtp);
                await Actions.Ok("SetSPAdminUrl", new { SPAdminUrl = Actions.Site }, instance);
                // Only the first recipient gets a Department value.
                await Actions.Ok("SetSiteUserSingleValueProperty", new { User = "i:0#.f|membership|kim@contoso.test", WellKnownField = "Department", Value = "Sales" }, instance);
                // SendPersonalEmail = 1 sends one message per recipient, so each message can carry
                // that recipient's own macro values.
                await Actions.Ok("SetEmailDeliveryOptions", new { SendPersonalEmail = 1, ExpandMacros = 1 }, instance);
                await Actions.Ok("SendEmailWithoutAttachments", new
                {
                    FromEmailHeader = "wf@contoso.test", ToEmailHeader = new[] { "kim@contoso.test", "lee@contoso.test" }, Subject = "For %Name%", Body = "<p>%Name% of %Department%</p>"
                }, instance);

                // Keys the two messages by their single envelope recipient; ToDictionary throws if
                // both went to the same address.
                var messages = new[] { smtp.Next(), smtp.Next() }.ToDictionary(m => m.Recipients.Single(), m => m.Message);
                // %Name% becomes the recipient's address and %Department% the stored value,
                // "Sales".
                Assert.Equal("For kim@contoso.test", messages["kim@contoso.test"].Subject);
                Assert.Contains("<p>kim@contoso.test of Sales</p>", messages["kim@contoso.test"].HtmlBody);
                // For the second recipient, who has no profile value set here, the subject is
                // expected to keep the macro text unchanged.
                Assert.Equal("For %Name%", messages["lee@contoso.test"].Subject);
            }
        }

        [Fact]
        public async Task PersonalEmailGoesToEachRecipientAloneAndPlainTextOptionDropsTheHtml()
        {
            using (var smtp = new SmtpSink())
            {
                var instance = await Workflow(smtp, convertToPlainText: 1);
                await Actions.Ok("SetEmailDeliveryOptions", new { SendPersonalEmail = 1, ExpandMacros = 0 }, instance);
                await Actions.Ok("SendEmailWithoutAttachments", new
                {
                    FromEmailHeader = "wf@contoso.test", ToEmailHeader = new[] { "bob@contoso.test", "carol@contoso.test" }, Subject = "News", Body = "<b>Hello</b>"
                }, instance);

                var first = smtp.Next();
                var second = smtp.Next();
                // Delivery order is not asserted, so the recipients of both messages are sorted
                // before they are compared.
                Assert.Equal(new[] { "bob@contoso.test", "carol@contoso.test" }, first.Recipients.Concat(second.Recipients).OrderBy(r => r));
                // With plain-text conversion on, there is no HTML part, and the tags are stripped
                // so that only "Hello" remains.
                Assert.Null(first.Message.HtmlBody);
                Assert.Equal("Hello", first.Message.TextBody.Trim());
            }
        }

        [Fact]
        public async Task AMessageWithoutRecipientsIsRefused()
        {
            using (var smtp = new SmtpSink())
            {
                // Empty To and no Cc or Bcc is refused before anything reaches SMTP, so the sink
                // receives nothing.
                var error = await Actions.Fails("SendEmailWithoutAttachments", new { FromEmailHeader = "wf@contoso.test", ToEmailHeader = new string[0], Subject = "Nobody" }, await Workflow(smtp));
                Assert.Equal("The e-mail message has no recipients.", error);
                Assert.Empty(smtp.Received);
            }
        }

        [Fact]
        public async Task GetEmailPropertyReadsTheMimeBody()
        {
            var mime = "From: \"Bob Stone\" <bob@contoso.test>\r\nTo: ann@contoso.test, carl@contoso.test\r\nSubject: Invoice\r\nImportance: low\r\n" +
                "Content-Type: text/plain\r\n\r\nPlease pay.\r\n";
            // The Header code selects the field: 2 the subject, 3 the sender's display name, 4 the
            // sender's address, 5 the To addresses joined by ';', 1 the body and 9 the importance,
            // with "low" coming back as "Low".
            async Task<string> Property(int header) => (string)(await Actions.Ok("GetEmailProperty", new { MimeBody = mime, Header = header }))["OutputVariable"];

            Assert.Equal("Invoice", await Property(2));
            Assert.Equal("Bob Stone", await Property(3));
            Assert.Equal("bob@contoso.test", await Property(4));
            Assert.Equal("ann@contoso.test;carl@contoso.test", await Property(5));
            Assert.Equal("Please pay.", (await Property(1)).Trim());
            Assert.Equal("Low", await Property(9));
        }

        [Fact]
        public async Task SendEmailWithWordBodySendsTheDocumentAsTheHtmlBodyWithTheDeliveryOptions()
        {
            // Reduced to a server-relative path, because both GetFolderByServerRelativeUrl and the
            // Body field below take that form.
            var library = new Uri((string)(await Actions.Ok("CreateList", new { Title = "Word Bodies", TemplateName = "Document Library" }))["ListUrl"]).AbsolutePath;
            using (var stream = new MemoryStream())
            {
                // The package must be disposed before ToArray, because the OpenXml document writes
                // its parts into the stream when it is disposed.
                using (var document = WordprocessingDocument.Create(stream, WordprocessingDocumentType.Document))
                {
                    var main = document.AddMainDocumentPart();
                    main.AddNewPart<StyleDefinitionsPart>().Styles = new Styles();
                    main.Document = new Document(new Body(new Paragraph(new Run(new Text("Dear Bob,"))), new Paragraph(new Run(new RunProperties(new Bold()), new Text("Pay today.")))));
                }
                using (var context = new ClientContext(Actions.Site))
                {
                    // Uploads the .docx directly through the client API instead of through an
                    // action.
                    context.Web.GetFolderByServerRelativeUrl(library).Files.Add(new FileCreationInformation { Url = "letter.docx", Content = stream.ToArray() });
                    context.ExecuteQuery();
                }
            }

            using (var smtp = new SmtpSink())
            {
                var instance = await Workflow(smtp);
                await Actions.Ok("SetSPAdminUrl", new { SPAdminUrl = Actions.Site }, instance);
                await Actions.Ok("SetSiteUserSingleValueProperty", new { User = "i:0#.f|membership|kim@contoso.test", WellKnownField = "Department", Value = "Sales" }, instance);
                await Actions.Ok("SetEmailDeliveryOptions", new { SendPersonalEmail = 1, ExpandMacros = 1 }, instance);
                // Body holds the server-relative path of the Word file, not text; the %Department%
                // in the subject is expanded from the profile.
                await Actions.Ok("SendEmailWithWordBody", new { FromEmailHeader = "wf@contoso.test", ToEmailHeader = new[] { "kim@contoso.test" }, Subject = "Letter to %Department%", Body = library + "/letter.docx" }, instance);
                var message = smtp.Next().Message;
                Assert.Equal("Letter to Sales", message.Subject);
                // Each paragraph turns into a <p>, and the bold run turns into <b>.
                Assert.Contains("<p>Dear Bob,</p>", message.HtmlBody);
                Assert.Contains("<b>Pay today.</b>", message.HtmlBody);
            }

            // A Body of only whitespace counts as empty; this is checked without an instance or
            // SMTP settings.
            Assert.Equal("Parameter 'Body' is empty.", await Actions.Fails("SendEmailWithWordBody", new { Body = " " }));
        }
    }
}

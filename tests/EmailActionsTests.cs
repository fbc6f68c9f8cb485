using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client;
using MimeKit;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FenmeBex.Tests
{
    public class EmailActionsTests
    {
        private static async Task<JObject> Ok(string className, object fields, Guid instance)
        {
            var output = await Actions.Run(className, fields, instance);
            Assert.True((bool)output["Succeded"], className + ": " + (string)output["Error"]);
            return output;
        }

        private static async Task<Guid> Workflow(SmtpSink smtp, int convertToPlainText = 0)
        {
            var instance = Guid.NewGuid();
            await Ok("SetSmtpServerOptions", new { Server = smtp.Server, SecureConnection = 0, ConvertToPlainText = convertToPlainText }, instance);
            return instance;
        }

        [Fact]
        public async Task SendEmailWithoutAttachmentsDeliversWithTheCustomHeaders()
        {
            using (var smtp = new SmtpSink())
            {
                var instance = await Workflow(smtp);
                await Ok("AddCustomHeadersToEmail", new { Headers = "X-Order: 42\r\nX-Source: workflow" }, instance);
                await Ok("SendEmailWithoutAttachments", new
                {
                    FromEmailHeader = "wf@contoso.test", ToEmailHeader = new[] { "bob@contoso.test" }, CcEmailHeader = new[] { "carol@contoso.test" },
                    BccEmailHeader = new JObject { ["0"] = "dave@contoso.test;erin@contoso.test" }, Subject = "Order 42", Body = "<p>Shipped</p>", Priority = 2
                }, instance);

                var (recipients, message) = smtp.Next();
                Assert.Equal(new[] { "bob@contoso.test", "carol@contoso.test", "dave@contoso.test", "erin@contoso.test" }, recipients);
                Assert.Equal("wf@contoso.test", message.From.Mailboxes.Single().Address);
                Assert.Equal("bob@contoso.test", message.To.Mailboxes.Single().Address);
                Assert.Equal("Order 42", message.Subject);
                Assert.Contains("<p>Shipped</p>", message.HtmlBody);
                Assert.Equal("42", message.Headers["X-Order"]);
                Assert.Equal("workflow", message.Headers["X-Source"]);
                Assert.Equal(MessageImportance.High, message.Importance);
            }
        }

        [Fact]
        public async Task SendEmailWithSharePointAttachmentsAttachesTheDocument()
        {
            var library = (string)(await Ok("CreateList", new { Title = "Mail Documents", TemplateName = "Document Library" }, Guid.NewGuid()))["ListUrl"];
            using (var context = new ClientContext(Actions.Site))
            {
                context.Web.GetList(library).RootFolder.Files.Add(new FileCreationInformation { Url = "offer.txt", Content = Encoding.UTF8.GetBytes("Offer text") });
                context.ExecuteQuery();
            }

            using (var smtp = new SmtpSink())
            {
                await Ok("SendEmailWithSharePointAttachments", new
                {
                    FromEmailHeader = "wf@contoso.test", ToEmailHeader = new[] { "bob@contoso.test" }, Subject = "Offer", Body = "See the offer.",
                    AttachmentFiles = new JObject { ["0"] = library + "/offer.txt" }
                }, await Workflow(smtp));

                var (recipients, message) = smtp.Next();
                Assert.Equal(new[] { "bob@contoso.test" }, recipients);
                Assert.Equal("Offer", message.Subject);
                var attachment = (MimePart)message.Attachments.Single();
                Assert.Equal("offer.txt", attachment.FileName);
                Assert.Equal("Offer text", ((TextPart)attachment).Text);
            }
        }

        [Fact]
        public async Task PersonalEmailGoesToEachRecipientAloneAndPlainTextOptionDropsTheHtml()
        {
            using (var smtp = new SmtpSink())
            {
                var instance = await Workflow(smtp, convertToPlainText: 1);
                await Ok("SetEmailDeliveryOptions", new { SendPersonalEmail = 1, ExpandMacros = 0 }, instance);
                await Ok("SendEmailWithoutAttachments", new
                {
                    FromEmailHeader = "wf@contoso.test", ToEmailHeader = new[] { "bob@contoso.test", "carol@contoso.test" }, Subject = "News", Body = "<b>Hello</b>"
                }, instance);

                var first = smtp.Next();
                var second = smtp.Next();
                Assert.Equal(new[] { "bob@contoso.test", "carol@contoso.test" }, first.Recipients.Concat(second.Recipients).OrderBy(r => r));
                Assert.Null(first.Message.HtmlBody);
                Assert.Equal("Hello", first.Message.TextBody.Trim());
            }
        }

        [Fact]
        public async Task AMessageWithoutRecipientsIsRefused()
        {
            using (var smtp = new SmtpSink())
            {
                var output = await Actions.Run("SendEmailWithoutAttachments", new { FromEmailHeader = "wf@contoso.test", ToEmailHeader = new string[0], Subject = "Nobody" }, await Workflow(smtp));
                Assert.False((bool)output["Succeded"]);
                Assert.Equal("The e-mail message has no recipients.", (string)output["Error"]);
                Assert.Empty(smtp.Received);
            }
        }

        [Fact]
        public async Task GetEmailPropertyReadsTheMimeBody()
        {
            var mime = "From: \"Bob Stone\" <bob@contoso.test>\r\nTo: ann@contoso.test, carl@contoso.test\r\nSubject: Invoice\r\nImportance: low\r\n" +
                "Content-Type: text/plain\r\n\r\nPlease pay.\r\n";
            async Task<string> Property(int header) => (string)(await Ok("GetEmailProperty", new { MimeBody = mime, Header = header }, Guid.NewGuid()))["OutputVariable"];

            Assert.Equal("Invoice", await Property(2));
            Assert.Equal("Bob Stone", await Property(3));
            Assert.Equal("bob@contoso.test", await Property(4));
            Assert.Equal("ann@contoso.test;carl@contoso.test", await Property(5));
            Assert.Equal("Please pay.", (await Property(1)).Trim());
            Assert.Equal("Low", await Property(9));
        }
    }
}

/*
 * Tests the mail receiving actions. The POP3 ones read fixed MIME texts from a Pop3Sink and either
 * write list items and documents into SharePoint or return message fields. The IMAP ones are aimed
 * at a port with no listener and are only expected to fail connecting. Mailbox signs in a login
 * and password container and returns its id, which is passed as the last argument of each
 * receiving call. Several tests reuse the Invoice message, changed with string Replace.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using FenmeBex.Activities.DTO;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FenmeBex.Tests
{
    /// <summary>
    /// Receiving: POP3 against a POP3 server the test starts on 127.0.0.1; IMAP (no server here) on a closed port.
    /// </summary>
    public class EmailReceiveTests
    {
        /// <summary>
        /// Multipart message with the text body "Please pay." and two attachments, invoice.pdf and
        /// note.txt.
        /// </summary>
        private const string Invoice = "From: \"Bob Stone\" <bob@contoso.test>\r\nTo: ann@contoso.test\r\nSubject: Invoice 7\r\nMIME-Version: 1.0\r\n" +
            "Content-Type: multipart/mixed; boundary=\"b\"\r\n\r\n--b\r\nContent-Type: text/plain\r\n\r\nPlease pay.\r\n" +
            "--b\r\nContent-Type: application/pdf\r\nContent-Disposition: attachment; filename=\"invoice.pdf\"\r\n\r\nPDF\r\n" +
            "--b\r\nContent-Type: text/plain\r\nContent-Disposition: attachment; filename=\"note.txt\"\r\n\r\nNote\r\n--b--\r\n";

        private static Task<Guid> Mailbox()
        {
            return Actions.SignIn(ContainerType.LoginPass, "{\"Login\":\"ann\",\"Password\":\"pw\"}", 1);
        }

        private static async Task<string> NewList(string title, string template)
        {
            return (string)(await Actions.Ok("CreateList", new { Title = title, TemplateName = template }))["ListUrl"];
        }

        [Fact]
        public async Task ReceiveEmailToListItemPopAddsEachMessageWithItsAttachments()
        {
            var list = await NewList("Received Invoices", "Custom List");
            using (var pop = new Pop3Sink(Invoice))
            {
                // IncludeAttachments = 1 copies the attachments onto the new item. The sink being
                // empty afterwards means the action removed the message it read.
                await Actions.Ok("ReceiveEmailToListItemPop", new { Server = pop.Server, SecureConnection = 0, IncludeAttachments = 1, ListUrl = list }, await Mailbox());
                Assert.Empty(pop.Messages);
            }

            using (var context = new ClientContext(Actions.Site))
            {
                var item = context.Web.GetListItem(list + "/DispForm.aspx?ID=1");
                context.Load(item);
                context.Load(item.AttachmentFiles);
                context.ExecuteQuery();
                // The item's Title is the message subject.
                Assert.Equal("Invoice 7", item["Title"]);
                Assert.Equal(new[] { "invoice.pdf", "note.txt" }, item.AttachmentFiles.Select(a => a.FileName).OrderBy(n => n));
            }
        }

        [Fact]
        public async Task ReceiveEmailToListItemPopKeepsAttachmentsOfTheSameName()
        {
            var list = await NewList("Received Twins", "Custom List");
            // Both attachments are now named invoice.pdf.
            using (var pop = new Pop3Sink(Invoice.Replace("note.txt", "invoice.pdf")))
            {
                await Actions.Ok("ReceiveEmailToListItemPop", new { Server = pop.Server, SecureConnection = 0, IncludeAttachments = 1, ListUrl = list }, await Mailbox());
            }

            using (var context = new ClientContext(Actions.Site))
            {
                var item = context.Web.GetListItem(list + "/DispForm.aspx?ID=1");
                context.Load(item.AttachmentFiles);
                context.ExecuteQuery();
                // The second copy gets " (1)" inserted before the extension.
                Assert.Equal(new[] { "invoice (1).pdf", "invoice.pdf" }, item.AttachmentFiles.Select(a => a.FileName).OrderBy(n => n));
            }
        }

        [Fact]
        public async Task ReceiveEmailPopAnswersTheLastMessageWithItsTextOrHtmlBody()
        {
            // The first message has another sender and the second has an extra To address. The
            // output matches the second, so the last message is the one returned.
            using (var pop = new Pop3Sink(Invoice.Replace("Bob Stone\" <bob", "Eve Park\" <eve"), Invoice.Replace("To: ann", "To: cy@contoso.test, ann")))
            {
                var output = await Actions.Ok("ReceiveEmailPop", new { Server = pop.Server, SecureConnection = 0, Body = 0 }, await Mailbox());
                // The sender comes as its address followed by its display name, separated by a
                // space.
                Assert.Equal("bob@contoso.test Bob Stone", (string)output["OutputSender"]);
                // The To addresses are joined by ';' in their header order.
                Assert.Equal("cy@contoso.test;ann@contoso.test", (string)output["OutputRecipients"]);
                Assert.Equal("Invoice 7", (string)output["OutputSubject"]);
                Assert.Equal("Please pay.", ((string)output["OutputBody"]).Trim());
                Assert.Empty(pop.Messages);
            }

            using (var pop = new Pop3Sink("From: bob@contoso.test\r\nTo: ann@contoso.test\r\nSubject: Hi\r\nContent-Type: text/html\r\n\r\n<p>Pay</p>\r\n"))
            {
                // Body = 1 selects the HTML body instead of the text one.
                var output = await Actions.Ok("ReceiveEmailPop", new { Server = pop.Server, SecureConnection = 0, Body = 1 }, await Mailbox());
                Assert.Equal("<p>Pay</p>", ((string)output["OutputBody"]).Trim());
            }
        }

        [Fact]
        public async Task ReceiveEmailPopLogsInToOffice365WithTheAccessTokenOfTheApplicationLogin()
        {
            // Sends the Office 365 token request to the local WebServicesStandIn server's login
            // route.
            Actions.SetAppSetting("Office365LoginUrl", WebServicesStandIn.Server.Url("login"));
            using (var pop = new Pop3Sink(Invoice) { OAuth = true })
            {
                var mailbox = await Actions.SignIn(ContainerType.LoginPass, "{\"Login\":\"ann@contoso.test@client-7@tenant-7\",\"Password\":\"secret\"}", 1);
                Assert.Equal("Invoice 7", (string)(await Actions.Ok("ReceiveEmailPop", new { Server = pop.Server, SecureConnection = 0, Body = 0 }, mailbox))["OutputSubject"]);
                // The POP login user is only the leading mailbox address of the compound login.
                Assert.Equal("ann@contoso.test", pop.User);

                var noSecret = await Actions.SignIn(ContainerType.LoginPass, "{\"Login\":\"ann@contoso.test@client-7@tenant-7\",\"Password\":\"\"}", 1);
                // With an empty password the token request fails, and the error names
                // 'client_secret'.
                Assert.Contains("'client_secret'", await Actions.Fails("ReceiveEmailPop", new { Server = pop.Server, SecureConnection = 0, Body = 0 }, noSecret));
            }
        }

        [Fact]
        public async Task SaveEmailAttachmentsSavesTheAttachmentsMatchingTheMask()
        {
            var library = await NewList("Saved Attachments", "Document Library");
            // The mask matches without regard to case: invoice.pdf matches *.PDF, note.txt matches
            // neither pattern, so one entry maps the name to its URL under the library.
            var output = await Actions.Ok("SaveEmailAttachments", new { Mask = "*.PDF;*.docx", MimeBody = Invoice, Url = library });
            Assert.Equal(library + "/invoice.pdf", (string)((JObject)output["OutputDictionary"]).Properties().Single(p => p.Name == "invoice.pdf").Value);
            Assert.Single(((JObject)output["OutputDictionary"]).Properties());
        }

        [Fact]
        public async Task ImapReceivingFromAClosedPortFails()
        {
            // Nothing listens on this port, so every IMAP connection attempt below fails.
            var server = "127.0.0.1:" + Actions.FreePort();
            var imap = await Actions.Fails("ReceiveEmailImap", new { Server = server, SecureConnection = 0, Body = 0 }, await Mailbox());
            Assert.StartsWith("Cannot connect to the IMAP server.", imap);

            // A Base64-encoded JSON token, given below with a '/' suffix in TokenOrLoginPass.
            var token = Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"Subject\":\"alice\"}"));
            var list = await NewList("Imap Inbox", "Custom List");
            var toList = await Actions.Fails("ReceiveEmailToListItemImap", new { Server = server, SecureConnection = 0, ListUrl = list, TokenOrLoginPass = token + "/posteingang" });
            Assert.StartsWith("Cannot connect to the IMAP server.", toList);

            // Here the login and password JSON is passed directly instead of a signed-in
            // container.
            var login = await Actions.Fails("ReceiveEmailToListItemImap", new { Server = server, SecureConnection = 0, ListUrl = list, TokenOrLoginPass = "{\"Login\":\"ann@contoso.test\",\"Password\":\"pw\"}" });
            Assert.StartsWith("Cannot connect to the IMAP server.", login);
        }
    }
}

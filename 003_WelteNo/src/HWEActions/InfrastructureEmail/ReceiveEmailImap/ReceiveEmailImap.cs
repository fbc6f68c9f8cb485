/*
 * Fetches messages over IMAP through ImapReceiver and describes only the last one in the returned
 * list. The server and security mode come from the input, and the login comes from the stored
 * LoginPassEmail property. The receiver is kept in a public field after the call.
 */
using System.Linq;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using FenmeBex.Activities.Common.Extensions;
using FenmeBex.Activities.DTO;
using WelteNo.Common.Email;
using HWE2013Common.Extensions;
using MailMessage = Rebex.Mail.MailMessage;
namespace WelteNo
{
    [WFAction(ID = "{A146D5BA-5F2B-42B9-9323-922A332B4B71}")]
    public class ReceiveEmailImap : DirectActionWF<ReceiveEmailImapInput, ReceiveEmailImapOutput>
    {
        public ImapReceiver receiver;
        public int Body { get; protected set; }

        [WFStoreProperty]
        public string LoginPassEmail { get; protected set; }

        public ReceiveEmailImapInput input { get; protected set; }

        public ReceiveEmailImap(ReceiveEmailImapInput input) : base(input)
        {
            Body = input.Body;
            this.input = input;
        }

        protected override async Task<ReceiveEmailImapOutput> ActionBody()
        {
            receiver = new ImapReceiver(input.Server, LoginPassEmail, input.SecureConnection);
            var result = receiver.GetEmails(true, Logger);
            // With no messages, every output is an empty string. Body equal to 1 picks the HTML
            // body when one exists and plain text otherwise. The sender is the address and the
            // display name joined by a space, and recipients are joined with ';'.
            return new ReceiveEmailImapOutput() {OutputBody = (Body == 1 && result.LastOrDefault()?.HasBodyHtml == true ? result.LastOrDefault().BodyHtml : result.LastOrDefault()?.BodyText) ?? "", OutputRecipients = result.LastOrDefault() != null ? string.Join(";", result.Last().To) : "", OutputSender = result.LastOrDefault()?.From?.Count > 0 ? result.LastOrDefault()?.From[0].Address + " " + result.LastOrDefault()?.From[0].DisplayName : "", OutputSubject = result.LastOrDefault()?.Subject ?? "", Succeded = true};
        }
    }
}

/*
 * Fetches messages over POP through PopReceiver and describes only the last one in the returned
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

namespace WelteNo
{
    [WFAction(ID = "{AC9C13FF-D85B-4426-B431-E1323C4A540F}")]
    public class ReceiveEmailPop : DirectActionWF<ReceiveEmailPopInput, ReceiveEmailPopOutput>

    {
        public PopReceiver receiver;
        public int Body { get; protected set; }

        [WFStoreProperty]
        public string LoginPassEmail { get; protected set; }

        public ReceiveEmailPopInput input { get; protected set; }

        public ReceiveEmailPop(ReceiveEmailPopInput input) : base(input)
        {
            Body = input.Body;
            this.input = input;
        }

        protected override async Task<ReceiveEmailPopOutput> ActionBody()
        {
            receiver = new PopReceiver(input.Server, LoginPassEmail, input.SecureConnection);
            var result = receiver.GetEmails(true, Logger);
            // An empty result gives empty strings in every field. Body equal to 1 selects HTML
            // only when the message has it and plain text otherwise. The sender is the address, a
            // space and the display name, and recipients are joined with ';'.
            return new ReceiveEmailPopOutput() { OutputBody = (Body == 1 && result.LastOrDefault()?.HasBodyHtml == true ? result.LastOrDefault().BodyHtml : result.LastOrDefault()?.BodyText) ?? "", OutputRecipients = result.LastOrDefault() != null ? string.Join(";", result.Last().To) : "", OutputSender = result.LastOrDefault()?.From?.Count > 0 ? result.LastOrDefault()?.From[0].Address + " " + result.LastOrDefault()?.From[0].DisplayName : "", OutputSubject = result.LastOrDefault()?.Subject ?? "", Succeded = true };
        }
    }
}

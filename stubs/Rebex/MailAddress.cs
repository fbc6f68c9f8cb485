// Stand-in for Rebex.Mime.Headers.MailAddress (Rebex is paid and not to be used): a mailbox of a message's From, To,
// CC, Bcc or Reply-To, over MimeKit's MailboxAddress.
using MimeKit;

namespace Rebex.Mime.Headers
{
    public class MailAddress
    {
        private readonly MailboxAddress mailbox;

        internal MailAddress(MailboxAddress mailbox)
        {
            this.mailbox = mailbox;
        }

        public string Address
        {
            get { return mailbox.Address; }
        }

        public string DisplayName
        {
            get { return mailbox.Name ?? string.Empty; }
        }

        /// <summary>
        /// "Name" &lt;address&gt;, or the address alone.
        /// </summary>
        public override string ToString()
        {
            return mailbox.ToString();
        }
    }
}

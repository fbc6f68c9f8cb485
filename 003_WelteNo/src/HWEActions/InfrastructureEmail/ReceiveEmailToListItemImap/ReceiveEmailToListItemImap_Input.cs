/*
 * Settings holding an IMAP server and security mode, an attachment flag, a list URL, an inline
 * folder URL, a credential string and an integer download limit.
 */
using FenmeBex.Activities.Common;

namespace WelteNo
{
    public class ReceiveEmailToListItemImapInput : WFActionInput
    {
        public string Server { get; set; }
        public int SecureConnection { get; set; }
        public int IncludeAttachments { get; set; }
        public string ListUrl { get; set; }
        public string InlineFolderUrl { get; set; }
        public string TokenOrLoginPass { get; set; }
        public int MaxEmailsToDownload { get; set; }
    }
}

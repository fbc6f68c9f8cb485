/*
 * Connection settings for the IMAP action, where Body set to 1 asks for the HTML body.
 */
using FenmeBex.Activities.Common;

namespace WelteNo
{
    public class ReceiveEmailImapInput : WFActionInput
    {
        public string Server { get; set; }
        public int SecureConnection { get; set; }
        public int Body { get; set; }
    }
}

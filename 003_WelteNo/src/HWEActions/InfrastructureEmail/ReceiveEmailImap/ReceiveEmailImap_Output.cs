using FenmeBex.Activities.Common;

namespace WelteNo
{
    /// <summary>
    /// Fields describing the last fetched message, each of which is an empty string when no message
    /// came back.
    /// </summary>
    public class ReceiveEmailImapOutput : WFActionOutput
    {
        public string OutputSender { get; set; }
        public string OutputRecipients { get; set; }
        public string OutputSubject { get; set; }
        public string OutputBody { get; set; }
    }
}

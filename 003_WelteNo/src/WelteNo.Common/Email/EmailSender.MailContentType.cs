namespace WelteNo.Common.Email
{
    public partial class EmailSender
    {
        /// <summary>
        /// How a message goes out: one message for all its recipients (Wrapper), or a message of its own to each
        /// recipient (PassThru, the personal e-mail of SetEmailDeliveryOptions).
        /// </summary>
        public enum MailContentType
        {
            Wrapper,
            PassThru
        }
    }
}

using WelteNo.Common.Strings;

namespace WelteNo.Common.Email
{
    /// <summary>
    /// Turns a message's HTML body into plain text (the ConvertToPlainText option of SetSmtpServerOptions).
    /// </summary>
    public static class EmailTextConverter
    {
        public static void Convert(EmailSender.EmailForSend email)
        {
            email.Body = new HtmlToText().ConvertHtml(email.Body ?? string.Empty);
            email.IsBodyHtml = false;
        }
    }
}

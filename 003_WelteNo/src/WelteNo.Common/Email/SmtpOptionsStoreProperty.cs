namespace WelteNo.Common.Email
{
    /// <summary>
    /// The SMTP server options that SetSmtpServerOptions saves: the server ("host" or "host:port"), whether the
    /// connection is secured, and whether HTML bodies are sent as plain text.
    /// </summary>
    internal class SmtpOptionsStoreProperty
    {
        public string SmtpServer { get; set; }
        public bool SecureConnection { get; set; }
        public bool ConvertToPlainText { get; set; }
    }
}

namespace WelteNo.Common
{
    /// <summary>
    /// The kind of e-mail a MailChimp list member receives.
    /// </summary>
    public enum MailChimpEmailType
    {
        html,
        text
    }
}

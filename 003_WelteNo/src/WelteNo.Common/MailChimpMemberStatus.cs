namespace WelteNo.Common
{
    /// <summary>
    /// The subscription status of a MailChimp list member, as the API writes it.
    /// </summary>
    public enum MailChimpMemberStatus
    {
        subscribed,
        unsubscribed,
        cleaned,
        pending
    }
}

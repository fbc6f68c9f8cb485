// Stand-in for MailChimp.Net (MailChimp API 3.0 client; not served): the subscription status of a member.
namespace MailChimp.Net.Models
{
    public enum Status
    {
        Subscribed,
        Unsubscribed,
        Cleaned,
        Pending
    }
}

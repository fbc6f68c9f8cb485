// Stand-in for MailChimp.Net (MailChimp API 3.0 client; not served): the kind of a campaign.
namespace MailChimp.Net.Core
{
    public enum CampaignType
    {
        Regular,
        Plaintext
    }
}

// Stand-in for MailChimp.Net (MailChimp API 3.0 client; not served): a filter for listing campaigns (none is applied).
namespace MailChimp.Net.Core
{
    public class CampaignRequest
    {
    }
}

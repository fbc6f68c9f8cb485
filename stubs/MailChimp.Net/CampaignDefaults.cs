// Stand-in for MailChimp.Net (MailChimp API 3.0 client; not served): the sender an audience's campaigns use by default.
using Newtonsoft.Json;

namespace MailChimp.Net.Models
{
    public class CampaignDefaults
    {
        [JsonProperty("from_name")]
        public string FromName { get; set; }

        [JsonProperty("from_email")]
        public string FromEmail { get; set; }
    }
}

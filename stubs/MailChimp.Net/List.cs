// Stand-in for MailChimp.Net (MailChimp API 3.0 client; not served): an audience (list).
using Newtonsoft.Json;

namespace MailChimp.Net.Models
{
    public class List
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("campaign_defaults")]
        public CampaignDefaults CampaignDefaults { get; set; }
    }
}

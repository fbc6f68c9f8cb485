// Stand-in for MailChimp.Net (MailChimp API 3.0 client; not served): a campaign as the API reads and writes it.
using MailChimp.Net.Core;
using Newtonsoft.Json;

namespace MailChimp.Net.Models
{
    public class Campaign
    {
        [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
        public string Id { get; set; }

        [JsonProperty("type")]
        public CampaignType Type { get; set; }

        [JsonProperty("recipients")]
        public Recipient Recipients { get; set; }

        [JsonProperty("settings")]
        public Setting Settings { get; set; }
    }
}

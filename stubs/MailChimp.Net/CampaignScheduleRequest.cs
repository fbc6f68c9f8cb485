// Stand-in for MailChimp.Net (MailChimp API 3.0 client; not served): when a campaign is to be sent.
using Newtonsoft.Json;

namespace MailChimp.Net.Models
{
    public class CampaignScheduleRequest
    {
        [JsonProperty("schedule_time")]
        public string ScheduleTime { get; set; }
    }
}

// Stand-in for MailChimp.Net (MailChimp API 3.0 client; not served): a campaign's settings.
using Newtonsoft.Json;

namespace MailChimp.Net.Models
{
    public class Setting
    {
        [JsonProperty("subject_line", NullValueHandling = NullValueHandling.Ignore)]
        public string SubjectLine { get; set; }

        [JsonProperty("title", NullValueHandling = NullValueHandling.Ignore)]
        public string Title { get; set; }

        [JsonProperty("from_name", NullValueHandling = NullValueHandling.Ignore)]
        public string FromName { get; set; }

        [JsonProperty("reply_to", NullValueHandling = NullValueHandling.Ignore)]
        public string ReplyTo { get; set; }

        [JsonProperty("to_name", NullValueHandling = NullValueHandling.Ignore)]
        public string ToName { get; set; }
    }
}

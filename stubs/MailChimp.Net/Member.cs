// Stand-in for MailChimp.Net (MailChimp API 3.0 client; not served): a member of an audience.
using Newtonsoft.Json;

namespace MailChimp.Net.Models
{
    public class Member
    {
        [JsonProperty("email_address")]
        public string EmailAddress { get; set; }

        [JsonProperty("email_type", NullValueHandling = NullValueHandling.Ignore)]
        public string EmailType { get; set; }

        [JsonProperty("status")]
        public Status Status { get; set; }
    }
}

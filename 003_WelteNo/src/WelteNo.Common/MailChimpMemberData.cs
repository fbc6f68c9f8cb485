using Newtonsoft.Json;

namespace WelteNo.Common
{
    /// <summary>
    /// A MailChimp list member as the API reads and writes it.
    /// </summary>
    public class MailChimpMemberData
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string email_address { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string email_type { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string status { get; set; }
    }
}

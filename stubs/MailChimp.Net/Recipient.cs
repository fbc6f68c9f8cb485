// Stand-in for MailChimp.Net (MailChimp API 3.0 client; not served): the audience a campaign goes to.
using Newtonsoft.Json;

namespace MailChimp.Net.Models
{
    public class Recipient
    {
        [JsonProperty("list_id")]
        public string ListId { get; set; }
    }
}

// Stand-in for MailChimp.Net (MailChimp API 3.0 client; not served): the template of a campaign's content and the text of its sections.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MailChimp.Net.Models
{
    public class ContentTemplate
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("sections", NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<string, object> Sections { get; set; }
    }
}

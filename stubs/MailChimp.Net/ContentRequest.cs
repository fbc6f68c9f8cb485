// Stand-in for MailChimp.Net (MailChimp API 3.0 client; not served): the content set on a campaign: HTML, plain text, or a template with its sections.
using Newtonsoft.Json;

namespace MailChimp.Net.Models
{
    public class ContentRequest
    {
        [JsonProperty("html", NullValueHandling = NullValueHandling.Ignore)]
        public string Html { get; set; }

        [JsonProperty("plain_text", NullValueHandling = NullValueHandling.Ignore)]
        public string PlainText { get; set; }

        [JsonProperty("template", NullValueHandling = NullValueHandling.Ignore)]
        public ContentTemplate Template { get; set; } = new ContentTemplate();

        public bool ShouldSerializeTemplate()
        {
            return Template.Id != 0;
        }
    }
}

// Stand-in for MailChimp.Net (MailChimp API 3.0 client; not served): the content of campaigns.
using System.Net.Http;
using System.Threading.Tasks;
using MailChimp.Net.Core;
using MailChimp.Net.Models;

namespace MailChimp.Net
{
    public class ContentLogic
    {
        private readonly ApiConnection api;

        internal ContentLogic(ApiConnection api)
        {
            this.api = api;
        }

        public Task AddOrUpdateAsync(string campaignId, ContentRequest content)
        {
            return api.SendAsync<object>(HttpMethod.Put, "campaigns/" + campaignId + "/content", content);
        }
    }
}

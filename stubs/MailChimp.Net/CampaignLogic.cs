// Stand-in for MailChimp.Net (MailChimp API 3.0 client; not served): the campaigns of the account.
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using MailChimp.Net.Core;
using MailChimp.Net.Models;
using Newtonsoft.Json;

namespace MailChimp.Net
{
    public class CampaignLogic
    {
        private readonly ApiConnection api;

        internal CampaignLogic(ApiConnection api)
        {
            this.api = api;
        }

        public Task<Campaign> GetAsync(string campaignId)
        {
            return api.SendAsync<Campaign>(HttpMethod.Get, "campaigns/" + campaignId, null);
        }

        public async Task<IEnumerable<Campaign>> GetAllAsync(CampaignRequest request)
        {
            // The request is ignored and at most 1000 campaigns are asked for, unlike
            // MailChimp.Net, which applies the request's filters and paging.
            return (await api.SendAsync<CampaignPage>(HttpMethod.Get, "campaigns?count=1000", null).ConfigureAwait(false)).Campaigns;
        }

        public Task<Campaign> AddAsync(Campaign campaign)
        {
            return api.SendAsync<Campaign>(HttpMethod.Post, "campaigns", campaign);
        }

        public Task DeleteAsync(string campaignId)
        {
            return api.SendAsync<object>(HttpMethod.Delete, "campaigns/" + campaignId, null);
        }

        public Task<Campaign> ReplicateCampaignAsync(string campaignId)
        {
            return api.SendAsync<Campaign>(HttpMethod.Post, "campaigns/" + campaignId + "/actions/replicate", null);
        }

        public Task SendAsync(string campaignId)
        {
            return api.SendAsync<object>(HttpMethod.Post, "campaigns/" + campaignId + "/actions/send", null);
        }

        public Task ScheduleAsync(string campaignId, CampaignScheduleRequest request)
        {
            return api.SendAsync<object>(HttpMethod.Post, "campaigns/" + campaignId + "/actions/schedule", request);
        }

        private class CampaignPage
        {
            [JsonProperty("campaigns")]
            public List<Campaign> Campaigns { get; set; }
        }
    }
}

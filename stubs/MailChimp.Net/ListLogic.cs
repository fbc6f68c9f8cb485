// Stand-in for MailChimp.Net (MailChimp API 3.0 client; not served): the audiences (lists) of the account.
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using MailChimp.Net.Core;
using MailChimp.Net.Models;
using Newtonsoft.Json;

namespace MailChimp.Net
{
    public class ListLogic
    {
        private readonly ApiConnection api;

        internal ListLogic(ApiConnection api)
        {
            this.api = api;
        }

        public Task<List> GetAsync(string listId)
        {
            return api.SendAsync<List>(HttpMethod.Get, "lists/" + listId, null);
        }

        public async Task<IEnumerable<List>> GetAllAsync(ListRequest request)
        {
            // Ignores the request, unlike MailChimp.Net, which applies its filters and paging.
            return (await api.SendAsync<ListPage>(HttpMethod.Get, "lists?count=1000", null).ConfigureAwait(false)).Lists;
        }

        private class ListPage
        {
            [JsonProperty("lists")]
            public List<List> Lists { get; set; }
        }
    }
}

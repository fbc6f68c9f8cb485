using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using Newtonsoft.Json;

namespace WelteNo.Common
{
    /// <summary>
    /// The MailChimp API 3.0 of the account's data center (the API key ends with it, "…-us1"): lists and their members.
    /// </summary>
    public class MailChimpApiClient
    {
        private readonly string apiKey;

        public MailChimpApiClient(string apiKey)
        {
            var dash = apiKey.LastIndexOf('-');
            if (dash < 0)
            {
                throw new ArgumentException("The MailChimp API key does not end with its data center (…-us1).");
            }
            this.apiKey = apiKey;
            BaseUrl = "https://" + apiKey.Substring(dash + 1) + ".api.mailchimp.com/3.0/";
        }

        public string BaseUrl { get; private set; }

        public Task<MailChimpListCollection> RetrieveLists()
        {
            return SendAsync<MailChimpListCollection>(HttpMethod.Get, "lists?count=1000", null);
        }

        public Task<MailChimpMemberData> RetrieveListMember(string listId, string emailAddress)
        {
            return SendAsync<MailChimpMemberData>(HttpMethod.Get, MemberPath(listId, emailAddress), null);
        }

        /// <summary>
        /// Subscribes the address: adds it to the list, or subscribes the existing member again.
        /// </summary>
        public void AddUpdateListMember(string listId, MailChimpMemberData memberData, bool isExistingMember)
        {
            memberData.status = MailChimpMemberStatus.subscribed.ToString();
            SendAsync<MailChimpMemberData>(HttpMethod.Put, MemberPath(listId, memberData.email_address), memberData).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Deletes the member (deleteCompletely 1) or marks it unsubscribed.
        /// </summary>
        public Task RemoveListMember(string listId, string emailAddress, int deleteCompletely, int sendGoodbye, int notify)
        {
            if (deleteCompletely == 1)
            {
                return SendAsync<object>(HttpMethod.Delete, MemberPath(listId, emailAddress), null);
            }
            var member = new MailChimpMemberData { email_address = emailAddress, status = MailChimpMemberStatus.unsubscribed.ToString() };
            return SendAsync<MailChimpMemberData>(HttpMethod.Put, MemberPath(listId, emailAddress), member);
        }

        /// <summary>
        /// A member's path: the MD5 of its lower-case address.
        /// </summary>
        public static string MemberPath(string listId, string emailAddress)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(emailAddress.ToLowerInvariant()));
                return "lists/" + listId + "/members/" + string.Concat(hash.Select(b => b.ToString("x2")));
            }
        }

        private async Task<T> SendAsync<T>(HttpMethod method, string path, object body)
        {
            using (var client = new HttpClient())
            using (var request = new HttpRequestMessage(method, BaseUrl + path))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.ASCII.GetBytes("apikey:" + apiKey)));
                if (body != null)
                {
                    request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                }
                HttpResponseMessage response;
                try
                {
                    response = await client.SendAsync(request).ConfigureAwait(false);
                }
                catch (HttpRequestException ex)
                {
                    throw new HweException(string.Format("MailChimp ({0}) cannot be reached: {1}", BaseUrl, ex.GetBaseException().Message), ex);
                }
                var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    throw new HweException(string.Format("MailChimp answered {0}: {1}", (int)response.StatusCode, text));
                }
                return JsonConvert.DeserializeObject<T>(text);
            }
        }
    }
}

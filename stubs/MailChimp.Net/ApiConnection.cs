// Stand-in for MailChimp.Net (MailChimp API 3.0 client; not served): the JSON requests to the API of the account's data center (the key's "-us1" suffix), with the key as Basic
// credentials; 404 raises MailChimpNotFoundException. The appSettings key MailChimpApiEndpoint gives the API's address, {0} the data center.
using System;
using System.Configuration;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace MailChimp.Net.Core
{
    internal class ApiConnection
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            Converters = { new StringEnumConverter(new CamelCaseNamingStrategy()) }
        };

        private readonly string apiKey;
        private readonly string baseUrl;

        public ApiConnection(string apiKey)
        {
            var dash = (apiKey ?? "").LastIndexOf('-');
            if (dash < 0) throw new ArgumentException("The MailChimp API key does not end with its data center (…-us1).");
            this.apiKey = apiKey;
            baseUrl = string.Format(ConfigurationManager.AppSettings["MailChimpApiEndpoint"] ?? "https://{0}.api.mailchimp.com/3.0/", apiKey.Substring(dash + 1));
        }

        public async Task<T> SendAsync<T>(HttpMethod method, string path, object body)
        {
            using (var client = new HttpClient())
            using (var request = new HttpRequestMessage(method, baseUrl + path))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.ASCII.GetBytes("apikey:" + apiKey)));
                if (body != null) request.Content = new StringContent(JsonConvert.SerializeObject(body, Settings), Encoding.UTF8, "application/json");
                HttpResponseMessage response;
                try
                {
                    response = await client.SendAsync(request).ConfigureAwait(false);
                }
                catch (HttpRequestException ex)
                {
                    throw new HttpRequestException(string.Format("MailChimp ({0}) cannot be reached: {1}", baseUrl, ex.GetBaseException().Message), ex);
                }
                var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (response.StatusCode == HttpStatusCode.NotFound) throw new MailChimpNotFoundException(text);
                // Failing statuses other than 404 raise HttpRequestException in this stub, where
                // MailChimp.Net raises its MailChimpException.
                if (!response.IsSuccessStatusCode) throw new HttpRequestException(string.Format("MailChimp answered {0}: {1}", (int)response.StatusCode, text));
                return string.IsNullOrEmpty(text) ? default(T) : JsonConvert.DeserializeObject<T>(text, Settings);
            }
        }
    }
}

// Stand-in for DevDefined.OAuth (OAuth 1.0a consumer library; not served): a request signed for the consumer and a
// token, sent over HttpWebRequest when its text is asked for.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using DevDefined.OAuth.Framework;

namespace DevDefined.OAuth.Consumer
{
    /// <summary>
    /// Gathers a request's method, URL, query, headers and body through chained calls. ToString()
    /// signs them together with the OAuth parameters, the query and any form body, sends the
    /// request with HttpWebRequest and returns the answer's body as text. Each call to ToString()
    /// sends the request again, with a fresh nonce and timestamp.
    /// </summary>
    internal class ConsumerRequest : IConsumerRequest
    {
        private const string FormContentType = "application/x-www-form-urlencoded";

        private readonly OAuthConsumerContext context;
        private readonly IToken token;
        private readonly IDictionary<string, string> extraOAuthParameters;
        private readonly List<KeyValuePair<string, string>> queryParameters = new List<KeyValuePair<string, string>>();
        private readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        private string method = "GET";
        private string url;
        private string body;
        private string contentType;

        public ConsumerRequest(OAuthConsumerContext context, IToken token, IDictionary<string, string> extraOAuthParameters)
        {
            this.context = context;
            this.token = token;
            this.extraOAuthParameters = extraOAuthParameters ?? new Dictionary<string, string>();
        }

        public IConsumerRequest ForMethod(string method)
        {
            this.method = method;
            return this;
        }

        public IConsumerRequest ForUrl(string url)
        {
            this.url = url;
            return this;
        }

        public IConsumerRequest WithBody(string body)
        {
            this.body = body;
            return this;
        }

        public IConsumerRequest WithRawContentType(string contentType)
        {
            this.contentType = contentType;
            return this;
        }

        public IConsumerRequest WithQueryParameters(IDictionary<string, string> parameters)
        {
            queryParameters.AddRange(parameters);
            return this;
        }

        public IConsumerRequest WithHeaders(IDictionary<string, string> headers)
        {
            foreach (var header in headers)
                this.headers[header.Key] = header.Value;
            return this;
        }

        /// <summary>
        /// Sends the request and gives the answer's body.
        /// </summary>
        public override string ToString()
        {
            var uri = BuildUri();
            var oauth = OAuthParameters();
            var signed = oauth.Concat(OAuthSignature.ParseForm(uri.Query)).ToList();
            if (body != null && string.Equals(contentType, FormContentType, StringComparison.OrdinalIgnoreCase))
                signed.AddRange(OAuthSignature.ParseForm(body));
            var signature = OAuthSignature.Sign(context, token == null ? null : token.TokenSecret, OAuthSignature.BaseString(method, uri, signed));
            oauth.Add(new KeyValuePair<string, string>("oauth_signature", signature));

            var request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = method;
            // The OAuth parameters always go in the Authorization header here, whatever
            // UseHeaderForOAuthParameters holds; DevDefined.OAuth, when that flag is false, sends
            // them in the query string or form body instead.
            request.Headers[HttpRequestHeader.Authorization] = "OAuth " + string.Join(",", oauth.Select(p => OAuthSignature.Encode(p.Key) + "=\"" + OAuthSignature.Encode(p.Value) + "\""));
            foreach (var header in headers)
            {
                switch (header.Key.ToLowerInvariant())
                {
                    case "accept": request.Accept = header.Value; break;
                    case "user-agent": request.UserAgent = header.Value; break;
                    default: request.Headers[header.Key] = header.Value; break;
                }
            }
            if (body != null)
            {
                request.ContentType = contentType;
                var bytes = Encoding.UTF8.GetBytes(body);
                request.ContentLength = bytes.Length;
                using (var stream = request.GetRequestStream())
                    stream.Write(bytes, 0, bytes.Length);
            }
            else if (method == "POST" || method == "PUT")
            {
                request.ContentLength = 0;
            }
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
                return reader.ReadToEnd();
        }

        private Uri BuildUri()
        {
            if (queryParameters.Count == 0) return new Uri(url);
            var query = string.Join("&", queryParameters.Select(p => OAuthSignature.Encode(p.Key) + "=" + OAuthSignature.Encode(p.Value)));
            return new Uri(url + (url.Contains("?") ? "&" : "?") + query);
        }

        private List<KeyValuePair<string, string>> OAuthParameters()
        {
            var parameters = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("oauth_consumer_key", context.ConsumerKey),
                new KeyValuePair<string, string>("oauth_nonce", Guid.NewGuid().ToString("N")),
                new KeyValuePair<string, string>("oauth_signature_method", context.SignatureMethod),
                new KeyValuePair<string, string>("oauth_timestamp", ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString()),
                new KeyValuePair<string, string>("oauth_version", "1.0")
            };
            if (token != null && !string.IsNullOrEmpty(token.Token))
                parameters.Add(new KeyValuePair<string, string>("oauth_token", token.Token));
            parameters.AddRange(extraOAuthParameters);
            return parameters;
        }
    }
}

// Stand-in for DevDefined.OAuth (OAuth 1.0a consumer library; not served): the consumer's session: request token,
// its exchange for an access token, and requests signed with the access token.
using System.Collections.Generic;
using System.Linq;
using DevDefined.OAuth.Framework;

namespace DevDefined.OAuth.Consumer
{
    public class OAuthSession
    {
        private readonly OAuthConsumerContext context;
        private readonly string requestTokenUrl;
        private readonly string accessTokenUrl;

        /// <summary>
        /// userAuthorizeUrl is ignored in this stub, unlike the library, which keeps it for the
        /// user authorization URL.
        /// </summary>
        public OAuthSession(OAuthConsumerContext consumerContext, string requestTokenUrl, string userAuthorizeUrl, string accessTokenUrl)
        {
            context = consumerContext;
            this.requestTokenUrl = requestTokenUrl;
            this.accessTokenUrl = accessTokenUrl;
        }

        public IToken AccessToken { get; set; }

        public IConsumerRequest Request()
        {
            return new ConsumerRequest(context, AccessToken, null);
        }

        /// <summary>
        /// POSTs to the request token URL (callback "oob") and reads oauth_token and oauth_token_secret.
        /// </summary>
        public IToken GetRequestToken()
        {
            var oauth = new Dictionary<string, string> { { "oauth_callback", "oob" } };
            return ReadToken(new ConsumerRequest(context, null, oauth).ForMethod("POST").ForUrl(requestTokenUrl).ToString());
        }

        /// <summary>
        /// POSTs to the access token URL, signed with the request token (if any), and reads the access token.
        /// </summary>
        public IToken ExchangeRequestTokenForAccessToken(IToken requestToken)
        {
            return ReadToken(new ConsumerRequest(context, requestToken, null).ForMethod("POST").ForUrl(accessTokenUrl).ToString());
        }

        private IToken ReadToken(string response)
        {
            var values = OAuthSignature.ParseForm(response).GroupBy(p => p.Key).ToDictionary(g => g.Key, g => g.First().Value);
            string token, secret;
            values.TryGetValue("oauth_token", out token);
            values.TryGetValue("oauth_token_secret", out secret);
            return new TokenBase { Token = token, TokenSecret = secret };
        }
    }
}

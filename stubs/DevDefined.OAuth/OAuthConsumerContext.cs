// Stand-in for DevDefined.OAuth (OAuth 1.0a consumer library; not served): the consumer's key, secret and signature
// method (PLAINTEXT, HMAC-SHA1, or RSA-SHA1 with Key).
using System.Security.Cryptography;

namespace DevDefined.OAuth.Consumer
{
    public class OAuthConsumerContext
    {
        public string ConsumerKey { get; set; }
        public string ConsumerSecret { get; set; }
        public string SignatureMethod { get; set; }
        public AsymmetricAlgorithm Key { get; set; }

        /// <summary>
        /// The OAuth parameters go in the Authorization header (the only way the caller asks for).
        /// </summary>
        public bool UseHeaderForOAuthParameters { get; set; }
    }
}

namespace WelteNo
{
    /// <summary>
    /// The OAuth 1.0a settings a workflow saves (store property OAuthOptions) for SendHttpOAuthRequest: the consumer
    /// (application) key and secret, the signature method, and the token endpoints.
    /// </summary>
    public class OAuthAuthenticationOptions
    {
        public enum SignatureMethodKind
        {
            PlainText = 0,
            HmacSha1 = 1,
            RsaSha1 = 2
        }

        public enum OAuthProviderKind
        {
            General = 0,
            XeroCom = 1
        }

        public OAuthProviderKind OAuthProvider { get; set; }
        public string AppId { get; set; }
        public string AppSecret { get; set; }
        public SignatureMethodKind SignatureMethod { get; set; }

        /// <summary>
        /// The PKCS#1 RSA private key, base64, for RSA-SHA1.
        /// </summary>
        public string RsaKey { get; set; }

        public string RequestTokenUrl { get; set; }
        public string AccessTokenUrl { get; set; }
    }
}

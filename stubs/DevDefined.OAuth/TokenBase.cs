// Stand-in for DevDefined.OAuth (OAuth 1.0a consumer library; not served): a token as the caller or a token endpoint
// gives it.
namespace DevDefined.OAuth.Framework
{
    public class TokenBase : IToken
    {
        public string ConsumerKey { get; set; }
        public string Token { get; set; }
        public string TokenSecret { get; set; }
    }
}

// Stand-in for DevDefined.OAuth (OAuth 1.0a consumer library; not served): a consumer's token and its secret.
namespace DevDefined.OAuth.Framework
{
    public interface IToken
    {
        string Token { get; }
        string TokenSecret { get; }
    }
}

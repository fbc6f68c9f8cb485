// Stand-in for Microsoft.IdentityModel.Tokens (Windows Identity Foundation 3.5): 002 imports the namespace but uses none of its types.
namespace Microsoft.IdentityModel.Tokens
{
    internal static class TokensNamespace
    {
    }
}

// Stand-in for Microsoft.IdentityModel.Claims (Windows Identity Foundation 3.5): one claim of an identity.
namespace Microsoft.IdentityModel.Claims
{
    public class Claim
    {
        public Claim(string claimType, string value)
        {
            ClaimType = claimType;
            Value = value;
        }

        public string ClaimType { get; private set; }

        public string Value { get; private set; }
    }
}

// Stand-in for Microsoft.IdentityModel.Claims (Windows Identity Foundation 3.5): an identity described by claims.
using System.Collections.Generic;

namespace Microsoft.IdentityModel.Claims
{
    public class ClaimsIdentity
    {
        public ClaimsIdentity(IEnumerable<Claim> claims)
        {
            Claims = new List<Claim>(claims);
        }

        public List<Claim> Claims { get; private set; }
    }
}

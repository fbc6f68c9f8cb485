using System.Net.NetworkInformation;

namespace WelteNo.Common
{
    /// <summary>
    /// Where the Active Directory options point.
    /// </summary>
    public static class CommonUtils
    {
        /// <summary>
        /// Gets the DNS name of the domain to work in: the forest named in the options, else the domain of this machine.
        /// </summary>
        public static string GetDomainFqdn(ForestOptionKind forest, string forestName)
        {
            if (forest == ForestOptionKind.Custom && !string.IsNullOrWhiteSpace(forestName))
            {
                return forestName;
            }

            return IPGlobalProperties.GetIPGlobalProperties().DomainName;
        }

        /// <summary>
        /// Gets the LDAP path of the root of that domain.
        /// </summary>
        public static string GetLdapPath(ForestOptionKind forest, string forestName)
        {
            return "LDAP://" + GetDomainFqdn(forest, forestName);
        }
    }
}

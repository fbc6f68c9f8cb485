/*
 * Lists the domains of a forest by reading crossRef objects from its configuration partition
 * through an ActiveDirectory instance, whose credentials and forest-name rules apply. Each Domain
 * holds the domain DN, DNS root, NetBIOS name, the crossRef's own DN and a parent. After loading,
 * a second pass replaces each parent crossRef DN with that parent's NetBIOS name. Parent therefore
 * ends up as a NetBIOS name when the parent is in the list, a DN when it is not, and null when no
 * trustParent was present.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;

namespace WelteNo.Common.ActiveDirectory
{
    internal class Domain
    {
        public const int ADS_SYSTEMFLAG_CR_NTDS_NC = 0x00000001; // Use only in NT DNC partitions. 
        public const int ADS_SYSTEMFLAG_CR_NTDS_DOMAIN = 0x00000002; // Use only in NT Domain partitions. 

        /// <summary>
        /// GetDomains passes nCName as distinguishedName, dnsRoot as dnsName, trustParent as
        /// parent, nETBIOSName as netbios and the crossRef's own DN as partitionDn.
        /// </summary>
        internal Domain(string distinguishedName, string dnsName, string parent, string netbios, string partitionDn)
        {
            DistinguishedName = distinguishedName;
            DnsName = dnsName;
            Parent = parent;
            NetbiosName = netbios;
            PartitionDN = partitionDn;
        }

        public string DistinguishedName { get; private set; }
        public string DnsName { get; private set; }
        public string Parent { get; internal set; }
        public string NetbiosName { get; private set; }
        internal string PartitionDN { get; set; }

        public static Domain[] GetDomains(ActiveDirectory ad, string forestDnsName)
        {
            var de = ad.GetEntryByPath("LDAP://" + (!string.IsNullOrWhiteSpace(forestDnsName) ? forestDnsName + "/" : string.Empty) + ad.GetConfigurationNamingContextDN(forestDnsName));
            var searcher = new DirectorySearcher(de);
            searcher.CacheResults = true;
            searcher.ReferralChasing = ReferralChasingOption.All;
            searcher.SearchScope = SearchScope.Subtree;
            // The OID 1.2.840.113556.1.4.804 is the LDAP bitwise-AND matching rule, so each
            // systemFlags clause requires its bit to be set. Together with DnsRoot=*, this keeps
            // domain crossRefs and drops other naming contexts.
            searcher.Filter = $"(&(objectClass=crossRef)(systemFlags:1.2.840.113556.1.4.804:={ADS_SYSTEMFLAG_CR_NTDS_NC})(systemFlags:1.2.840.113556.1.4.804:={ADS_SYSTEMFLAG_CR_NTDS_DOMAIN})(DnsRoot=*))";
            // A PageSize of 0 turns paging off, so one result set is returned, subject to the
            // server's size limit.
            searcher.PageSize = 0;
            searcher.PropertiesToLoad.Add("nCName");
            searcher.PropertiesToLoad.Add("dnsRoot");
            searcher.PropertiesToLoad.Add("nETBIOSName");
            searcher.PropertiesToLoad.Add("trustParent");
            searcher.PropertiesToLoad.Add("distinguishedName");
            List<Domain> results = new List<Domain>();
            using (var searchResults = searcher.FindAll())
            {
                foreach (SearchResult searchResult in searchResults)
                {
                    string nCName = null;
                    if (searchResult.Properties.Contains("nCName") && searchResult.Properties["nCName"].Count > 0)
                    {
                        nCName = Convert.ToString(searchResult.Properties["nCName"][0]);
                    }

                    string dnsRoot = null;
                    if (searchResult.Properties.Contains("dnsRoot") && searchResult.Properties["dnsRoot"].Count > 0)
                    {
                        dnsRoot = Convert.ToString(searchResult.Properties["dnsRoot"][0]);
                    }

                    string nETBIOSName = null;
                    if (searchResult.Properties.Contains("nETBIOSName") && searchResult.Properties["nETBIOSName"].Count > 0)
                    {
                        nETBIOSName = Convert.ToString(searchResult.Properties["nETBIOSName"][0]);
                    }

                    string trustParent = null;
                    if (searchResult.Properties.Contains("trustParent") && searchResult.Properties["trustParent"].Count > 0)
                    {
                        trustParent = Convert.ToString(searchResult.Properties["trustParent"][0]);
                    }

                    string distinguishedName = null;
                    if (searchResult.Properties.Contains("distinguishedName") && searchResult.Properties["distinguishedName"].Count > 0)
                    {
                        distinguishedName = Convert.ToString(searchResult.Properties["distinguishedName"][0]);
                    }

                    // Entries lacking an nCName or NetBIOS name are skipped; dnsRoot, trustParent
                    // and the crossRef DN may still be null.
                    if (!string.IsNullOrWhiteSpace(nCName) && !string.IsNullOrWhiteSpace(nETBIOSName))
                    {
                        results.Add(new Domain(nCName, dnsRoot, trustParent, nETBIOSName, distinguishedName));
                    }
                }
            }

            de.Close();
            for (var i = 0; i < results.Count; i++)
            {
                var result = results[i];
                // A child's trustParent of CN=ROOT,CN=Partitions,CN=Configuration,DC=r,DC=local
                // equals the root entry's PartitionDN, so its Parent becomes ROOT. The match is
                // case-insensitive, the first match wins, and PartitionDN values are never
                // changed, so the order of the pass does not matter.
                if (result.Parent != null)
                {
                    for (var j = 0; j < results.Count; j++)
                    {
                        var current = results[j];
                        if (result.Parent.Equals(current.PartitionDN, StringComparison.InvariantCultureIgnoreCase))
                        {
                            result.Parent = current.NetbiosName;
                            break;
                        }
                    }
                }
            }

            return results.ToArray();
        }
    }
}

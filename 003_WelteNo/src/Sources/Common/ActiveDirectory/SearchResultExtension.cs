/*
 * Reads one attribute from a search result, taking it from the result's own properties when
 * present, such as a Global Catalog hit. Otherwise it binds the entry over LDAP through the
 * ActiveDirectory instance and loads just that attribute. Success is reported to the server log
 * and a null value to the user log; a failed bind is also logged there and returns null.
 */
using System;
using System.Collections;
using System.DirectoryServices;

namespace WelteNo.Common.ActiveDirectory
{
    internal static class SearchResultExtension
    {
        public static IEnumerable GetAttributeValue(this SearchResult searchResult, string attributeName, WelteNo.Common.ActiveDirectory.ActiveDirectory ad)
        {
            string dn = null;
            string dataSourceName = null;
            IEnumerable value = null;
            if (searchResult.Properties.Contains(attributeName))
            {
                value = searchResult.Properties[attributeName];
                dataSourceName = "Global Catalog";
            }
            else
            {
                // distinguishedName is read outside the try, so a result without it throws to the
                // caller instead of being logged.
                dn = searchResult.Properties["distinguishedName"][0].ToString();
                try
                {
                    using (var de = ad.GetEntryBySearchResult(searchResult))
                    {
                        de.RefreshCache(new string[] { attributeName });
                        value = de.Properties[attributeName];
                    }
                }
                catch (Exception ex)
                {
                    ad.OnWriteToLog($"Cannot get attribute {attributeName} for entry {dn} from Active Directory. {ex.Message}");
                    return null;
                }

                dataSourceName = "Active Directory";
            }

            if (value != null)
            {
                ad.OnWriteToServerLog(string.Format("Value of the \"{0}\" attribute has been successfully retrieved from {1}.", attributeName, dataSourceName));
            }
            else
            {
                ad.OnWriteToLog($"Value of the \"{attributeName}\" attribute is null.");
            }

            return value;
        }
    }
}

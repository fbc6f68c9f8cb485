using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;

namespace WelteNo.Common.ActiveDirectory
{
    /// <summary>
    /// Account work in the domain at an LDAP path, with the Active Directory login and password of the workflow (the
    /// service account when none is set).
    /// </summary>
    internal partial class ADUtils
    {
        private readonly ActiveDirectory _activeDirectory;

        public ADUtils(string loginPassAD)
        {
            // A null login becomes "{}", so ActiveDirectory never gets null.
            _activeDirectory = new ActiveDirectory(loginPassAD ?? "{}", null);
        }

        #region Workers

        /// <summary>
        /// Creates the worker for the forest of the options, acting as the service account.
        /// </summary>
        public static ADWorker CreateADWorker(ADOptions options)
        {
            return new ADWorker(options);
        }

        /// <summary>
        /// Finds a user or group by its logon name in the worker's domain, else in its Global Catalog.
        /// </summary>
        public static Task<SearchResult> FindAccountFromActiveDirectoryOrGC(string accountName, ADWorker ad)
        {
            // Runs the search synchronously and wraps the result in a completed task.
            return Task.FromResult(ad.FindAccount(accountName, AdObjectClass.UserOrGroup));
        }

        /// <summary>
        /// Finds an account of the object class by its logon name (DOMAIN\name, name@domain or a SharePoint claim). A
        /// directory that cannot be searched fails naming the search root and the filter.
        /// </summary>
        public static SearchResult SearchAccount(DirectorySearcher searcher, string logonName, string objectClass)
        {
            string domainName;
            // The domain part is dropped: only sAMAccountName is matched, under the searcher's
            // root.
            string accountName = logonName.CleanupSharePointUsername().ExtractLogonName(out domainName);
            searcher.Filter = $"(&(|(objectClass={objectClass}))(sAMAccountName={accountName.EscapeSearchFilter()}))";
            try
            {
                // FindOne returns null when nothing matches; GetFoundEntry turns that into the
                // not-found error.
                return searcher.FindOne();
            }
            catch (Exception ex)
            {
                throw new HweException($"Could not search {searcher.SearchRoot.Path} for {searcher.Filter}. {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Binds to the account found, or fails saying that it was not found.
        /// </summary>
        public static DirectoryEntry GetFoundEntry(ActiveDirectory ad, SearchResult account, string logonName)
        {
            if (account == null)
            {
                throw new HweException($"Account \"{logonName}\" was not found in the Active Directory.");
            }

            return ad.GetEntryBySearchResult(account);
        }

        #endregion

        #region Accounts

        public async Task RemoveUserFromGroup(string ldapPath, string userLogonName, string groupLogonName)
        {
            // Both entries are disposed when done, and the user entry is disposed even when the
            // group search fails after the user was found.
            using (var user = FindEntry(ldapPath, userLogonName, AdObjectClass.UserOrGroup))
            using (var group = FindEntry(ldapPath, groupLogonName, AdObjectClass.Group))
            {
                string userDN = Convert.ToString(user.Properties["distinguishedName"].Value);
                // Removing a non-member changes and commits nothing.
                if (group.Properties["member"].Contains(userDN))
                {
                    group.Properties["member"].Remove(userDN);
                    group.CommitChanges();
                }
            }
        }

        public async Task DeleteUser(string ldapPath, string logonName)
        {
            using (var user = FindEntry(ldapPath, logonName, AdObjectClass.User))
            {
                // DeleteTree removes the account and any child objects at once, with no
                // CommitChanges.
                user.DeleteTree();
            }
        }

        public void SetUserAttributeValue(string ldapPath, string userLogonName, string attributeName, string attributeValue)
        {
            using (var user = FindEntry(ldapPath, userLogonName, AdObjectClass.User))
            {
                // Null or empty clears the attribute rather than writing an empty value.
                if (string.IsNullOrEmpty(attributeValue))
                {
                    user.Properties[attributeName].Clear();
                }
                else
                {
                    user.Properties[attributeName].Value = attributeValue;
                }

                user.CommitChanges();
            }
        }

        public void SetUserMVAttributeValue(string ldapPath, string userLogonName, string attributeName, IList<string> attributeValues)
        {
            using (var user = FindEntry(ldapPath, userLogonName, AdObjectClass.User))
            {
                // All values are replaced, and an empty list leaves the attribute cleared. A null
                // list throws before CommitChanges, so nothing is saved.
                user.Properties[attributeName].Clear();
                foreach (string value in attributeValues)
                {
                    user.Properties[attributeName].Add(value);
                }

                user.CommitChanges();
            }
        }

        public async Task SetUserPassword(string ldapPath, string userLogonName, string password)
        {
            using (var user = FindEntry(ldapPath, userLogonName, AdObjectClass.User))
            {
                // The password is set by the Invoke itself; CommitChanges saves only property
                // changes.
                user.Invoke("SetPassword", new object[] { password });
                user.CommitChanges();
            }
        }

        /// <summary>
        /// The root and the searcher are disposed here; the entry returned is the caller's to
        /// dispose.
        /// </summary>
        private DirectoryEntry FindEntry(string ldapPath, string logonName, string objectClass)
        {
            using (var root = _activeDirectory.GetEntryByPath(ldapPath))
            using (var searcher = new DirectorySearcher(root))
            {
                return GetFoundEntry(_activeDirectory, SearchAccount(searcher, logonName, objectClass), logonName);
            }
        }

        #endregion
    }
}

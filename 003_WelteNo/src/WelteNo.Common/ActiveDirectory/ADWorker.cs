using System.DirectoryServices;
using FenmeBex.Activities.Common;

namespace WelteNo.Common.ActiveDirectory
{
    /// <summary>
    /// The Active Directory of the options' forest, worked in as the service account: a searcher over its domain
    /// (AD_Search) and, behind it, its Global Catalog.
    /// </summary>
    internal class ADWorker : ActiveDirectory
    {
        private readonly string _ldapPath;

        public ADWorker(ADOptions options)
            : base("{}", options)
        {
            _ldapPath = CommonUtils.GetLdapPath(options?.Forest ?? ForestOptionKind.Current, options?.ForestName);
            AD_Search = new DirectorySearcher(GetEntryByPath(_ldapPath));
        }

        public DirectorySearcher AD_Search { get; private set; }

        /// <summary>
        /// Finds the account in the domain, else in the Global Catalog. When neither finds it and the domain could not be
        /// searched, that failure is the answer.
        /// </summary>
        public SearchResult FindAccount(string accountName, string objectClass)
        {
            SearchResult result = null;
            HweException searchError = null;
            try
            {
                result = ADUtils.SearchAccount(AD_Search, accountName, objectClass);
            }
            catch (HweException ex)
            {
                searchError = ex;
            }

            result = result ?? PerformGcAccountSearch(accountName, objectClass);
            if (result == null && searchError != null)
            {
                throw searchError;
            }

            return result;
        }

        /// <summary>
        /// Moves the user into the organizational unit with the distinguished name <paramref name="ou"/>.
        /// </summary>
        public void ChangeUserOU(string logonName, string ou)
        {
            using (var user = ADUtils.GetFoundEntry(this, FindAccount(logonName, AdObjectClass.User), logonName))
            using (var container = GetEntryByPath(_ldapPath + "/" + ou))
            {
                user.MoveTo(container);
            }
        }

        public void DeleteGroup(string logonName)
        {
            using (var group = ADUtils.GetFoundEntry(this, FindAccount(logonName, AdObjectClass.Group), logonName))
            {
                group.DeleteTree();
            }
        }

        public override void Dispose()
        {
            AD_Search.SearchRoot.Dispose();
            AD_Search.Dispose();
        }
    }
}

using System.DirectoryServices;

namespace WelteNo.Common.ActiveDirectory
{
    internal static class DirectorySearcherExtension
    {
        /// <summary>
        /// Sets the searcher up to read groups and their members: all pages, across referrals, with the attributes that
        /// the member lookups read.
        /// </summary>
        public static void ConfigGroupSearcher(this DirectorySearcher searcher)
        {
            searcher.PageSize = 1000;
            searcher.ReferralChasing = ReferralChasingOption.All;
            searcher.PropertiesToLoad.Clear();
            searcher.PropertiesToLoad.AddRange(new[] { "distinguishedName", "member", "mail", "objectClass" });
        }
    }
}

// Stand-in for Microsoft.SharePoint.Client.Social (CSOM): the social features of the in-memory SharePoint; who follows what,
// by user login, for the whole process.
using System.Collections.Generic;

namespace Microsoft.SharePoint.Client.Social
{
    internal static class SocialStore
    {
        public static readonly Dictionary<string, HashSet<string>> Following = new Dictionary<string, HashSet<string>>();

        public static HashSet<string> FollowedBy(string login)
        {
            HashSet<string> followed;
            if (!Following.TryGetValue(login.ToLowerInvariant(), out followed))
                Following[login.ToLowerInvariant()] = followed = new HashSet<string>();
            return followed;
        }
    }
}

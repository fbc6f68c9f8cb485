// Stand-in for Microsoft.SharePoint.Client.Social (CSOM): the social features of the in-memory SharePoint; who follows what,
// and each user's feed, by user login, for the whole process.
using System.Collections.Generic;

namespace Microsoft.SharePoint.Client.Social
{
    internal static class SocialStore
    {
        public static readonly Dictionary<string, HashSet<string>> Following = new Dictionary<string, HashSet<string>>();
        public static readonly Dictionary<string, List<SocialThread>> Feeds = new Dictionary<string, List<SocialThread>>();

        public static HashSet<string> FollowedBy(string login)
        {
            return Of(Following, login);
        }

        public static List<SocialThread> FeedOf(string login)
        {
            return Of(Feeds, login);
        }

        private static T Of<T>(Dictionary<string, T> byLogin, string login) where T : new()
        {
            T value;
            if (!byLogin.TryGetValue(login.ToLowerInvariant(), out value))
                byLogin[login.ToLowerInvariant()] = value = new T();
            return value;
        }
    }
}

// Stand-in for SharePoint itself (the server behind Microsoft.SharePoint.Client): the user profile service of the
// in-memory farm: each account's profile properties, a text or a list of texts.
using System;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Client.Farm
{
    internal static class UserProfiles
    {
        private static readonly Dictionary<string, Dictionary<string, object>> profiles = new Dictionary<string, Dictionary<string, object>>(StringComparer.OrdinalIgnoreCase);

        public static Dictionary<string, object> Of(string accountName)
        {
            Dictionary<string, object> profile;
            if (!profiles.TryGetValue(accountName, out profile))
                profiles[accountName] = profile = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            return profile;
        }
    }
}

// Stand-in for Microsoft.SharePoint (server object model): the name of an app principal.
using System;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// Two names match when their identifiers are equal, ignoring case.
    /// </summary>
    public class SPAppPrincipalName
    {
        private SPAppPrincipalName(string identifier)
        {
            Identifier = identifier;
        }

        internal string Identifier { get; private set; }

        public static SPAppPrincipalName CreateFromAppPrincipalIdentifier(string appPrincipalIdentifier)
        {
            return new SPAppPrincipalName(appPrincipalIdentifier);
        }

        internal bool Matches(SPAppPrincipalName other)
        {
            return string.Equals(Identifier, other.Identifier, StringComparison.OrdinalIgnoreCase);
        }
    }
}

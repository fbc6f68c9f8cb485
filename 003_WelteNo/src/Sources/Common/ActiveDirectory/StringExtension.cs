/*
 * String helpers for LDAP: escaping DN components and search-filter values, splitting
 * domain-qualified logon names, and stripping SharePoint prefixes from user names.
 */
using System.Linq;
using System.Text;

namespace WelteNo.Common.ActiveDirectory
{
    internal static class StringExtension
    {
        public static string EscapeLdapPath(this string stringToEscape)
        {
            // Each listed character becomes a backslash plus its two-digit uppercase hex code, so
            // a,b gives a\2Cb. Backslash is listed first, so the backslashes added later are not
            // escaped again.
            char[] charactersToEscape = "\\,+\"<>;=/\r\n".ToCharArray();
            for (int i = 0; i < charactersToEscape.Length; i++)
            {
                stringToEscape = stringToEscape.Replace(
                    new string(charactersToEscape, i, 1),
                    $@"\{string.Format("{0:X2}", Encoding.ASCII.GetBytes(charactersToEscape, i, 1)[0])}");
            }

            return stringToEscape;
        }

        public static string EscapeSearchFilter(this string filter)
        {
            if (filter == null)
            {
                return null;
            }

            // Backslash is replaced first for the same reason; a*(b) becomes a\2a\28b\29, so these
            // characters are matched literally as sAMAccountName values.
            return filter.Replace(@"\", @"\5c")
                            .Replace("*", @"\2a")
                            .Replace("(", @"\28")
                            .Replace(")", @"\29")
                            .Replace("/", @"\2f");
        }

        public static string ExtractLogonName(this string logonName, out string domainName)
        {
            domainName = null;
            if (logonName.Contains('\\'))
            {    // user or group name is presented as \Name or Domain\Name.
                var splittedUsername = logonName.Split('\\');
                domainName = splittedUsername[0];
                logonName = splittedUsername[1];
            }

            if (logonName.Contains('@'))
            {    // user or group name is presented as Name@Domain
                var splittedUsername = logonName.Split('@');
                domainName = splittedUsername[1];
                logonName = splittedUsername[0];
            }

            return logonName;
        }

        public static string CleanupSharePointUsername(this string userName)
        {
            if (!string.IsNullOrWhiteSpace(userName))
            {
                userName = userName.Trim();
                int ipos = userName.LastIndexOf('|');
                if (ipos > 0 && ipos != userName.Length - 1)
                {
                    userName = userName.Substring(ipos + 1);
                }

                ipos = userName.IndexOf(";#");
                if (ipos > 0 && ipos < userName.Length - 2)
                {
                    userName = userName.Substring(ipos + 2);
                }
            }

            return userName;
        }
    }
}

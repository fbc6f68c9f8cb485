/*
 * Derives the profile site's base address from the edit-profile link by cutting at "/_layouts/"
 * and keeping the slash before it. A link with the marker absent or at index 0 throws.
 */
using FenmeBex.Activities.Common;
using Microsoft.SharePoint.Client.UserProfiles;

namespace WelteNo.Common.Administration
{
    internal static class PeopleManagerExtension
    {
        public static string GetProfileUrl(this PeopleManager manager)
        {
            var mySiteUrl = manager.EditProfileLink;

            var index = mySiteUrl.IndexOf("/_layouts/");
            if (index <= 0)
            {
                throw new HweException("Could not get url to the user profile. EditProfileLink=" + manager.EditProfileLink);
            }

            // The + 1 keeps the slash, so "x/_layouts/y" yields "x/".
            return mySiteUrl.Substring(0, index + 1);
        }
    }
}

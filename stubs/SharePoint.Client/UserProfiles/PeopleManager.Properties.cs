// Stand-in for Microsoft.SharePoint.Client.UserProfiles (CSOM): the profile properties of the in-memory farm's users,
// and its My Site host (/my on the context's server).
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client.Farm;

namespace Microsoft.SharePoint.Client.UserProfiles
{
    public partial class PeopleManager
    {
        /// <summary>
        /// The My Site host, where the profiles' pictures are kept.
        /// </summary>
        public string MyPersonalUrl
        {
            get { return new Uri(Context.Url).GetLeftPart(UriPartial.Authority) + "/my/"; }
        }

        public string EditProfileLink
        {
            get { return MyPersonalUrl + "_layouts/15/EditProfile.aspx"; }
        }

        /// <summary>
        /// A property of an account's profile; the values of a multi-valued one joined by '|'.
        /// </summary>
        public ClientResult<string> GetUserProfilePropertyFor(string accountName, string propertyName)
        {
            var result = new ClientResult<string>();
            Context.AddQuery(() =>
            {
                object value;
                Farm.UserProfiles.Of(accountName).TryGetValue(propertyName, out value);
                var values = value as IList<string>;
                result.Value = values != null ? string.Join("|", values) : (string)value;
            });
            return result;
        }

        public void SetSingleValueProfileProperty(string accountName, string propertyName, string propertyValue)
        {
            Context.AddQuery(() => Farm.UserProfiles.Of(accountName)[propertyName] = propertyValue);
        }

        public void SetMultiValuedProfileProperty(string accountName, string propertyName, IList<string> propertyValues)
        {
            var values = propertyValues.ToList();
            Context.AddQuery(() => Farm.UserProfiles.Of(accountName)[propertyName] = values);
        }
    }
}

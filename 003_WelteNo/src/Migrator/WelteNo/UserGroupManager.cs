using System;
using Microsoft.SharePoint.Client;

namespace WelteNo
{
    /// <summary>
    /// Finds users and groups of a site by name.
    /// </summary>
    public class UserGroupManager : IDisposable
    {
        private readonly Web web;

        public UserGroupManager(Web web)
        {
            this.web = web;
        }

        /// <summary>
        /// The account name (login) of a user given by login, e-mail or name.
        /// </summary>
        public string GetUserAccountName(string user)
        {
            var found = web.EnsureUser(user);
            web.Context.Load(found);
            web.Context.ExecuteQuery();
            return found.LoginName;
        }

        /// <summary>
        /// The id of the site group of that name.
        /// </summary>
        public string GetGroupIDByName(string groupName)
        {
            var group = web.SiteGroups.GetByName(groupName);
            web.Context.Load(group);
            web.Context.ExecuteQuery();
            return group.Id.ToString();
        }

        public void Dispose()
        {
        }
    }
}

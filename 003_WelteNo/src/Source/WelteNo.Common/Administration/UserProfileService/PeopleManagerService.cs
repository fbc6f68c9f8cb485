/*
 * Reads and writes single user-profile properties through a PeopleManager. Each call first rejects
 * a blank login or property name. It then hands the request to a RetryableClientQuery built on the
 * manager's client context.
 */
using System;
using FenmeBex.Activities.Common;
using Microsoft.SharePoint.Client.UserProfiles;

namespace WelteNo.Common.Administration
{
    /// <summary>
    /// IUserProfileService, использующий <see cref="PeopleManager"/>.
    /// </summary>
    internal class PeopleManagerService : IUserProfileService
    {
        private readonly PeopleManager _peopleManager;

        public PeopleManagerService(PeopleManager peopleManager)
        {
            if (peopleManager == null)
            {
                throw new ArgumentNullException("peopleManager");
            }

            _peopleManager = peopleManager;
        }

        public string GetProperty(string loginName, string propertyName)
        {
            if (string.IsNullOrWhiteSpace(loginName))
            {
                throw new ArgumentException("The loginName cannot be null or empty.", "loginName");
            }
            if (string.IsNullOrWhiteSpace(propertyName))
            {
                throw new ArgumentException("The propertyName cannot be null or empty.", "propertyName");
            }

            // The request is issued inside the delegate given to ExecuteQuery, so it runs under
            // that query object on the manager's own context.
            var query = new RetryableClientQuery(_peopleManager.Context);
            // Declared outside the delegate so the delegate can assign it and the value can be
            // read after ExecuteQuery returns.
            Microsoft.SharePoint.Client.ClientResult<string> profilePropertyResult = null;
            query.ExecuteQuery(() =>
            {
                profilePropertyResult = _peopleManager.GetUserProfilePropertyFor(loginName, propertyName);
            }, null);

            // A ClientResult is filled in only by the round trip, so Value is read after
            // execution; a null value is returned as an empty string.
            return profilePropertyResult.Value ?? string.Empty;
        }

        public void SetProperty(string loginName, string propertyName, string value)
        {
            if (string.IsNullOrWhiteSpace(loginName))
            {
                throw new ArgumentException("The loginName cannot be null or empty.", "loginName");
            }
            if (string.IsNullOrWhiteSpace(propertyName))
            {
                throw new ArgumentException("The propertyName cannot be null or empty.", "propertyName");
            }

            var query = new RetryableClientQuery(_peopleManager.Context);
            query.ExecuteQuery(() =>
            {
                // The value itself is not validated, so null or empty is passed on unchanged.
                _peopleManager.SetSingleValueProfileProperty(loginName, propertyName, value);
            }, null);
        }
    }
}

/*
 * Presents the same profile fields for a SharePoint client User. The AccountName, Title and
 * WorkEmail getters read LoginName, Title and Email from the User object. Their setters write the
 * profile properties AccountName, PreferredName and WorkEmail, so a read after such a write
 * returns the User value, not the new one. Every other field goes through the service keyed by the
 * user's LoginName.
 */
using System;
using Microsoft.SharePoint.Client;

namespace WelteNo.Common.Administration
{
    /// <summary>
    /// Возвращает значения как из профиля так и из SPUser.
    /// </summary>
    internal class UserProfileModelFromProfileMixed : IUserProfileModel
    {
        private readonly IUserProfileService _service;
        /// <summary>
        /// Every service call reads this object's LoginName, so that property has to be loaded on
        /// the client object before any profile access.
        /// </summary>
        private readonly User _user;

        /// <summary>
        /// Initializes a new instance of the <see cref="UserProfileModelFromProfileMixed"/> class.
        /// </summary>
        /// <param name="userPofileService">Сервис для доступа к свойствам профиля.</param>
        /// <param name="user">Объекта Microsoft.SharePoint.Client.User.</param>
        public UserProfileModelFromProfileMixed(IUserProfileService userPofileService, User user)
        {
            if (userPofileService == null)
            {
                throw new ArgumentNullException("userPofileService");
            }

            _service = userPofileService;
            // The throw expression rejects a null user during the assignment.
            _user = user ?? throw new ArgumentNullException("user");
        }

        /// <inheritdoc/>
        public string AboutMe
        {
            get { return GetProperty("AboutMe"); }
            set { SetProperty("AboutMe", value); }
        }

        public string AccountName
        {
            // Read from the User object, while the setter writes the AccountName profile property.
            get { return _user.LoginName; }
            set { SetProperty("AccountName", value); }
        }

        public string Title
        {
            // Getter and setter use different sources: User.Title for reading, the PreferredName
            // profile property for writing.
            get { return _user.Title; }
            set { SetProperty("PreferredName", value); }
        }

        public string MobilePhone
        {
            get { return GetProperty("CellPhone"); }
            set { SetProperty("CellPhone", value); }
        }

        public string JobTitle
        {
            get { return GetProperty("SPS-JobTitle"); }
            set { SetProperty("SPS-JobTitle", value); }
        }

        public string SipAddress
        {
            get { return GetProperty("SPS-SipAddress"); }
            set { SetProperty("SPS-SipAddress", value); }
        }

        public string TimeZone
        {
            get { return GetProperty("SPS-TimeZone"); }
            set { SetProperty("SPS-TimeZone", value); }
        }

        public string WorkEmail
        {
            // Read from User.Email, while the setter writes the WorkEmail profile property.
            get { return _user.Email; }
            set { SetProperty("WorkEmail", value); }
        }

        public string WorkPhone
        {
            get { return GetProperty("WorkPhone"); }
            set { SetProperty("WorkPhone", value); }
        }

        public string Department
        {
            get { return GetProperty("Department"); }
            set { SetProperty("Department", value); }
        }

        public string Manager
        {
            get { return GetProperty("Manager"); }
            set { SetProperty("Manager", value); }
        }

        public string FirstName
        {
            get { return GetProperty("FirstName");}
            // Equivalent to SetProperty("FirstName", value), since both pass the user's LoginName
            // to the service.
            set { _service.SetProperty(_user.LoginName, "FirstName", value); }
        }

        public string LastName
        {
            get
            {
                return GetProperty("LastName");
            }
            set { SetProperty("LastName", value); }
        }

        public string Office
        {
            get { return GetProperty("Office"); }
            set { SetProperty("Office", value); }
        }

        public string GetProperty( string propertyName)
        {
            // The user's LoginName is the key passed to the service for every profile read.
            return _service.GetProperty(_user.LoginName, propertyName);
        }

        public void SetProperty(string propertyName, string value)
        {
            _service.SetProperty(_user.LoginName, propertyName, value);
        }
    }
}

/*
 * Exposes a fixed set of profile fields for one login name as properties. Every getter and setter
 * forwards to the injected service under a profile property name, and several names differ from
 * the property: Title maps to PreferredName, MobilePhone to CellPhone, and JobTitle, SipAddress
 * and TimeZone to "SPS-" names. Nothing is cached here; whether repeated reads hit the server
 * depends on the service passed in.
 */
using System;

namespace WelteNo.Common.Administration
{
    /// <summary>
    /// Возвращаемые значения одинаковы с значениями профиля.
    /// </summary>
    internal class UserProfileModelFromProfile : IUserProfileModel
    {
        /// <summary>
        /// Every get and set goes through this service, so its caching or round-trip behaviour
        /// applies to each property access.
        /// </summary>
        private readonly IUserProfileService _service;
        /// <summary>
        /// Holds the login name as a string, not a user object.
        /// </summary>
        private readonly string _user;

        /// <summary>
        /// Initializes a new instance of the <see cref="UserProfileModelFromProfile"/> class.
        /// </summary>
        /// <param name="userPofileService">Сервис для доступа к свойствам профиля.</param>
        /// <param name="loginName">Имя Логина.</param>
        public UserProfileModelFromProfile( IUserProfileService userPofileService, string loginName)
        {
            if (userPofileService == null)
            {
                throw new ArgumentNullException("userPofileService");
            }
            // A blank login is rejected here, so later property calls cannot reach the service
            // with an empty user.
            if (string.IsNullOrWhiteSpace(loginName))
            {
                throw new ArgumentException("The loginName cannot be null or empty.", "loginName");
            }

            _service = userPofileService;
            _user = loginName;
        }

        /// <inheritdoc/>
        public string AboutMe
        {
            get { return GetProperty("AboutMe"); }
            set { SetProperty("AboutMe", value); }
        }

        public string AccountName
        {
            get { return GetProperty("AccountName"); }
            set { SetProperty("AccountName", value); }
        }

        public string Title
        {
            // Title reads and writes the PreferredName profile property, not a property called
            // Title.
            get { return GetProperty("PreferredName"); }
            set { SetProperty("PreferredName", value); }
        }

        public string MobilePhone
        {
            // MobilePhone is stored under CellPhone.
            get { return GetProperty("CellPhone"); }
            set { SetProperty("CellPhone", value); }
        }

        public string JobTitle
        {
            // JobTitle, SipAddress and TimeZone use the "SPS-" prefixed property names.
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
            get { return GetProperty("WorkEmail"); }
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
            get { return GetProperty("FirstName"); }
            // Calls the service directly instead of SetProperty, but it passes the same arguments,
            // so the effect is identical.
            set { _service.SetProperty(_user, "FirstName", value); }
        }

        public string LastName
        {
            get { return GetProperty("LastName"); }
            set { SetProperty("LastName", value); }
        }

        public string Office
        {
            get { return GetProperty("Office"); }
            set { SetProperty("Office", value); }
        }

        /// <summary>
        /// Public, so callers can read any profile property name, including ones with no typed
        /// property here.
        /// </summary>
        public string GetProperty(string propertyName)
        {
            return _service.GetProperty(_user, propertyName);
        }

        /// <summary>
        /// Public counterpart for writing arbitrary property names.
        /// </summary>
        public void SetProperty(string propertyName, string value)
        {
            _service.SetProperty(_user, propertyName, value);
        }
    }
}

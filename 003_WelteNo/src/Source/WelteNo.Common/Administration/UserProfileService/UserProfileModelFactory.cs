using System;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.UserProfiles;

namespace WelteNo.Common.Administration
{
    /// <summary>
    /// Создает экземпляры IUserProfileModel по User. 
    /// </summary>
    internal class UserProfileModelFactory : IUserProfileModelFactory
    {
        private readonly ClientContext _context;

        /// <summary>
        /// Initializes a new instance of the <see cref="UserProfileModelFactory"/> class.
        /// </summary>
        /// <param name="context">Контекст клиента.</param>
        public UserProfileModelFactory(ClientContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            _context = context;
        }

        /// <summary>
        /// Создает экземпляры IUserProfileModel по User.
        /// </summary>
        /// <param name="user">Объекта Microsoft.SharePoint.Client.User.</param>
        /// <returns>Экземпляры IUserProfileModel.</returns>
        public IUserProfileModel Create(User user)
        {
            // Every call builds a new PeopleManager and an uncached service, so each property read
            // is a separate server round trip.
            IUserProfileService userProfileService = new PeopleManagerService(new PeopleManager(_context));
            return CreateFromService(userProfileService, user);
        }

        /// <summary>
        /// Создает экземпляры IUserProfileModel по User.
        /// </summary>
        /// <param name="user">Объекта Microsoft.SharePoint.Client.User.</param>
        /// <returns>Экземпляры IUserProfileModel.</returns>
        public IUserProfileModel CreateCached(User user)
        {
            // The cache lives inside this one model and serves one user. That is why keying by
            // property name alone is enough.
            IUserProfileService userProfileService =
                new CachingUserProfileService(new PeopleManagerService(new PeopleManager(_context)));
            return CreateFromService(userProfileService, user);
        }

        /// <summary>
        /// Both factory methods return the mixed model, which reads some fields from the User
        /// object rather than the profile.
        /// </summary>
        private IUserProfileModel CreateFromService(IUserProfileService service, User user)
        {
            if (service == null)
            {
                throw new ArgumentNullException("service");
            }
            if (user == null)
            {
                throw new ArgumentNullException("user");
            }

            // The User is stored as given. Its LoginName, Title and Email must be loaded on the
            // context before those properties are read.
            return new UserProfileModelFromProfileMixed(service, user);
        }
    }
}

/*
 * Wraps another profile service and caches property values keyed by property name alone; the login
 * name is ignored. Reads for different login names with the same property share one entry. Writes
 * go to the inner service first and then overwrite the cached value.
 */
using System;
using System.Collections.Generic;

namespace WelteNo.Common.Administration
{
    /// <summary>
    /// Кеширует результаты запросов к userProfileService.
    /// Работает по logonName и propertyName. logonName не используется при сохранении, так что не нужно очищать кеш при выставлении property
    /// </summary>
    internal sealed class CachingUserProfileService : IUserProfileService
    {
        private readonly IUserProfileService _userProfileService;

        /// <summary>
        /// Keyed by property name only, so the first value read or written for a name is served to
        /// every later caller of this instance.
        /// </summary>
        private readonly Dictionary<string, string> _cache = new Dictionary<string, string>();

        public CachingUserProfileService(IUserProfileService userProfileService)
        {
            if (userProfileService == null)
            {
                throw new ArgumentNullException("userProfileService");
            }

            _userProfileService = userProfileService;
        }

        public string GetProperty(string loginName, string propertyName)
        {
            if (string.IsNullOrWhiteSpace(propertyName))
            {
                throw new ArgumentException("The propertyName cannot be null or empty.", "propertyName");
            }

            string result;
            // A null result from the inner service is cached as well, since Dictionary accepts
            // null values, so a missing value is not re-queried.
            if (!_cache.TryGetValue(propertyName, out result))
            {
                result = _userProfileService.GetProperty(loginName, propertyName);
                _cache.Add(propertyName, result);
            }
            return result;
        }

        public void SetProperty(string loginName, string propertyName, string value)
        {
            // If the inner write throws, the cache is left unchanged because the update below is
            // never reached.
            _userProfileService.SetProperty(loginName, propertyName, value);

            if (_cache.ContainsKey(propertyName))
            {
                _cache[propertyName] = value;
            }
            else
            {
                _cache.Add(propertyName, value);
            }
        }
    }
}

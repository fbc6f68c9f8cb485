using System.Globalization;

namespace WelteNo.Common.Culture
{
    public static class CultureHelper
    {
        /// <summary>
        /// The culture of a name such as "de-DE"; none given: the current culture.
        /// </summary>
        public static CultureInfo GetCultureInfo(string name)
        {
            return string.IsNullOrWhiteSpace(name) ? CultureInfo.CurrentCulture : new CultureInfo(name.Trim());
        }
    }
}

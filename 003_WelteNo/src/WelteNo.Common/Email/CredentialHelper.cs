using System.Net;
using Newtonsoft.Json;

namespace WelteNo.Common.Email
{
    /// <summary>
    /// The mail login that SetAuthentication (target SMTP) saved.
    /// </summary>
    public static class CredentialHelper
    {
        /// <summary>
        /// The login and password of the saved container; none saved: null, the server is used without login.
        /// </summary>
        public static NetworkCredential GetToken(string loginPassEmail)
        {
            if (string.IsNullOrWhiteSpace(loginPassEmail))
            {
                return null;
            }

            dynamic loginPass = JsonConvert.DeserializeObject(loginPassEmail);
            return new NetworkCredential((string)loginPass.Login, (string)loginPass.Password);
        }
    }
}

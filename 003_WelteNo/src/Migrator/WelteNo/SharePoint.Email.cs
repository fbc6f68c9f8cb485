using System.Net;
using Newtonsoft.Json;

namespace WelteNo
{
    public partial class SharePoint
    {
        /// <summary>
        /// Whether the site was opened with a login and password (not for a token's or the workflow's user).
        /// </summary>
        public bool HasCredentials
        {
            get
            {
                var credentials = cnt.Credentials as NetworkCredential;
                return credentials != null && !string.IsNullOrEmpty(credentials.Password);
            }
        }

        /// <summary>
        /// The login and password the site was opened with, as SetAuthentication saves them ({Login, Password}).
        /// </summary>
        public string LoginPass
        {
            get
            {
                var credentials = (NetworkCredential)cnt.Credentials;
                return JsonConvert.SerializeObject(new { Login = credentials.UserName, Password = credentials.Password });
            }
        }
    }
}

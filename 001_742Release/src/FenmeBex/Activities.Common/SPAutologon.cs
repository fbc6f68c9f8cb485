using System;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FenmeBex.Activities.Common
{
    /// <summary>
    /// Auto logon tokens (TokenSPAutoLogon): like a SharePoint token (base64 of the JSON {Subject, Issued, Sts}), they
    /// name the user a SharePoint context acts for.
    /// </summary>
    public static class SPAutologon
    {
        /// <summary>
        /// The auto logon token for the account, from the STS of the SharePoint token that vouches for it; null where
        /// the text is no SharePoint token (e.g. a login and password).
        /// </summary>
        public static string GetAutoLogonToken(string token, string account)
        {
            JObject model;
            try
            {
                model = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(token)));
            }
            catch (Exception)
            {
                return null;
            }

            if (model["Subject"] == null)
                return null;

            var autoLogon = new
            {
                Subject = account,
                Issued = DateTime.UtcNow,
                Sts = (string)model["Sts"]
            };
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(autoLogon)));
        }
    }
}

/*
 * Builds an Exchange client from whichever credentials are supplied: a token gives an O365Client,
 * otherwise a JSON login/password string gives an EWSClient, and having neither throws.
 */
using Microsoft.Exchange.WebServices.Data;
using System;

namespace WelteNo.Common.Exchange
{
    public class Client
    {
        public static IClient Create(string loginAndPassForExchange, string tokenForExchange, string ewsUrl, string preferredCulture = null)
        {
            IClient c = null;

            // A token takes precedence, so login/password is ignored when both are given.
            if (tokenForExchange != null)
            {
                c = new O365Client(tokenForExchange, ewsUrl);
            }
            else if (loginAndPassForExchange != null)
            {
                // The JSON is expected to have Login and Password members, read dynamically below.
                var val = System.Web.Helpers.Json.Decode(loginAndPassForExchange);
                string login = val.Login;
                string password = val.Password;
                // preferredCulture is passed only on this path.
                c = new EWSClient(login, password, ewsUrl, preferredCulture);
            }
            else
            {
                throw new Exception("Authenticaton token or login/password is not specified");
            }
            return c;
        }
    }
}

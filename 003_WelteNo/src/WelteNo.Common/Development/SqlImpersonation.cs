/*
 * Decides whether database access needs Windows impersonation and, if so, starts it from
 * JSON-encoded credentials. The login and password are decoded and used only when the manager
 * reports integrated security. Otherwise null is returned, which callers can hand to a using
 * statement.
 */
using FenmeBex.Activities.Common;

namespace WelteNo.Common.Development
{
    static class SqlImpersonation
    {
        /// <summary>
        /// Impersonates Windows SQL login depending on the connection mode if needed.
        /// </summary>
        /// <param name="manager">SQL manager object.</param>
        /// <param name="loginPassSql">Data attached to SQL manager object.</param>
        public static ImpersonationContext ImpersonateIfNeeded(SqlManager manager, string loginPassSql)
        {
            if (manager.IsIntergatedSecurityEnabled)
            {
                if (string.IsNullOrWhiteSpace(loginPassSql))
                {
                    throw new HweException("You must specify SQL Server login and password to use integrated security mode. Use Set Authentication action to specify user and password.");
                }
                // Expects a JSON object with Login and Password members; a missing member reads as
                // null through the dynamic result.
                dynamic loginPass = System.Web.Helpers.Json.Decode(loginPassSql);
                string login = loginPass.Login;
                string pass = loginPass.Password;

                if (string.IsNullOrWhiteSpace(login))
                {
                    throw new HweException("You must specify SQL Server login to use integrated security mode.");
                }

                // Only the login is checked, so an empty password is passed on to the logon.
                WindowsImpersonation wimp = new WindowsImpersonation(login, pass);
                return wimp.Impersonate();
            }
            return null;
        }
    }
}

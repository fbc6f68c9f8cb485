// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data; Exchange is a server and no package is served):
// the user a service logs in as; that user's mailbox is the one it works on.
namespace Microsoft.Exchange.WebServices.Data
{
    public class WebCredentials
    {
        public WebCredentials(string username, string password)
        {
            User = username;
            Password = password;
        }

        internal string User { get; private set; }
        internal string Password { get; private set; }
    }
}

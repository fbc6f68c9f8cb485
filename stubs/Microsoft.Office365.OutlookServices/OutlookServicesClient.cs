// Stand-in for Microsoft.Office365.OutlookServices (the Outlook REST client of Office 365, a server; no package is served):
// a client of the signed-in user's calendar; each call first asks for its access token, and the events of each token's
// user are kept in memory for the life of the process.
using System;
using System.Threading.Tasks;

namespace Microsoft.Office365.OutlookServices
{
    public class OutlookServicesClient
    {
        public OutlookServicesClient(Uri serviceRoot, Func<Task<string>> accessTokenGetter)
        {
            Me = new User(accessTokenGetter);
        }

        public User Me { get; private set; }
    }
}

// Stand-in for Microsoft.Office365.OutlookServices (the Outlook REST client of Office 365, a server; no package is served):
// the signed-in user.
using System;
using System.Threading.Tasks;

namespace Microsoft.Office365.OutlookServices
{
    public class User
    {
        internal User(Func<Task<string>> accessTokenGetter)
        {
            Events = new EventCollection(accessTokenGetter);
        }

        public EventCollection Events { get; private set; }
    }
}

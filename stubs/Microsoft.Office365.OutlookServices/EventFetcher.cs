// Stand-in for Microsoft.Office365.OutlookServices (the Outlook REST client of Office 365, a server; no package is served):
// an event of the calendar by its id.
using System;
using System.Threading.Tasks;

namespace Microsoft.Office365.OutlookServices
{
    public class EventFetcher
    {
        private readonly EventCollection events;
        private readonly string id;

        internal EventFetcher(EventCollection events, string id)
        {
            this.events = events;
            this.id = id;
        }

        public async Task<Event> ExecuteAsync()
        {
            Event item;
            if (!(await events.Calendar()).TryGetValue(id, out item))
            {
                throw new InvalidOperationException("The specified object was not found in the store.");
            }
            return item;
        }
    }
}

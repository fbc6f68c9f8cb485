// Stand-in for Microsoft.Office365.OutlookServices (the Outlook REST client of Office 365, a server; no package is served):
// the events of the user's calendar, by the user the access token names.
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace Microsoft.Office365.OutlookServices
{
    public class EventCollection
    {
        private static readonly ConcurrentDictionary<string, ConcurrentDictionary<string, Event>> Calendars = new ConcurrentDictionary<string, ConcurrentDictionary<string, Event>>();

        private readonly Func<Task<string>> accessTokenGetter;

        internal EventCollection(Func<Task<string>> accessTokenGetter)
        {
            this.accessTokenGetter = accessTokenGetter;
        }

        public async Task AddEventAsync(Event item)
        {
            var calendar = await Calendar();
            item.Id = Guid.NewGuid().ToString("N");
            item.Calendar = calendar;
            calendar[item.Id] = item;
        }

        public EventFetcher this[string id]
        {
            get { return new EventFetcher(this, id); }
        }

        internal async Task<ConcurrentDictionary<string, Event>> Calendar()
        {
            var token = await accessTokenGetter();
            return Calendars.GetOrAdd(token, t => new ConcurrentDictionary<string, Event>());
        }
    }
}

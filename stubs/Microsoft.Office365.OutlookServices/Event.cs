// Stand-in for Microsoft.Office365.OutlookServices (the Outlook REST client of Office 365, a server; no package is served):
// an event of the calendar.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.Office365.OutlookServices
{
    public class Event
    {
        public Event()
        {
            Attendees = new List<Attendee>();
            Categories = new List<string>();
        }

        public string Id { get; internal set; }
        public string Subject { get; set; }
        public Location Location { get; set; }
        public ItemBody Body { get; set; }
        public DateTimeTimeZone Start { get; set; }
        public DateTimeTimeZone End { get; set; }
        public bool? IsAllDay { get; set; }
        public IList<Attendee> Attendees { get; set; }
        public IList<string> Categories { get; set; }
        public Importance? Importance { get; set; }
        public int? ReminderMinutesBeforeStart { get; set; }
        public bool? ResponseRequested { get; set; }
        public bool? IsCancelled { get; set; }

        internal ConcurrentDictionary<string, Event> Calendar { get; set; }

        /// <summary>
        /// The changes are made on the calendar's own event, so there is nothing more to send.
        /// </summary>
        public Task UpdateAsync()
        {
            return Task.FromResult(0);
        }

        public Task DeleteAsync()
        {
            Event removed;
            Calendar.TryRemove(Id, out removed);
            return Task.FromResult(0);
        }

        /// <summary>
        /// Declines the event; it leaves the calendar.
        /// </summary>
        public Task DeclineAsync(string comment, bool sendResponse)
        {
            IsCancelled = true;
            return DeleteAsync();
        }
    }
}

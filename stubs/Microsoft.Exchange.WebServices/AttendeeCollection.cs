// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data; Exchange is a server and no package is served):
// the required or optional attendees of a meeting.
using System.Collections.Generic;

namespace Microsoft.Exchange.WebServices.Data
{
    public class AttendeeCollection : List<Attendee>
    {
        public AttendeeCollection()
        {
        }

        internal AttendeeCollection(IEnumerable<Attendee> attendees) : base(attendees)
        {
        }

        public Attendee Add(string smtpAddress)
        {
            var attendee = new Attendee(smtpAddress);
            Add(attendee);
            return attendee;
        }
    }
}

// Stand-in for Microsoft.Office365.OutlookServices (the Outlook REST client of Office 365, a server; no package is served):
// an attendee of an event.
namespace Microsoft.Office365.OutlookServices
{
    public class Attendee
    {
        public AttendeeType? Type { get; set; }
        public EmailAddress EmailAddress { get; set; }
    }
}

// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data; Exchange is a server and no package is served):
// an attendee of a meeting.
namespace Microsoft.Exchange.WebServices.Data
{
    public class Attendee
    {
        public Attendee(string smtpAddress)
        {
            Address = smtpAddress;
        }

        public string Address { get; private set; }
    }
}

// Stand-in for Microsoft.Office365.OutlookServices (the Outlook REST client of Office 365, a server; no package is served):
// whether an attendee is required.
namespace Microsoft.Office365.OutlookServices
{
    public enum AttendeeType
    {
        Required,
        Optional,
        Resource
    }
}

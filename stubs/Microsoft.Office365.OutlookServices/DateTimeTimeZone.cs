// Stand-in for Microsoft.Office365.OutlookServices (the Outlook REST client of Office 365, a server; no package is served):
// a time as text, with its time zone.
namespace Microsoft.Office365.OutlookServices
{
    public class DateTimeTimeZone
    {
        public string DateTime { get; set; }
        public string TimeZone { get; set; }
    }
}

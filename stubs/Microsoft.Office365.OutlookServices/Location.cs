// Stand-in for Microsoft.Office365.OutlookServices (the Outlook REST client of Office 365, a server; no package is served):
// where an event takes place.
namespace Microsoft.Office365.OutlookServices
{
    public class Location
    {
        public string DisplayName { get; set; }
    }
}

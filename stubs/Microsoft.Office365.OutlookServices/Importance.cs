// Stand-in for Microsoft.Office365.OutlookServices (the Outlook REST client of Office 365, a server; no package is served):
// the importance of an event.
namespace Microsoft.Office365.OutlookServices
{
    public enum Importance
    {
        Low,
        Normal,
        High
    }
}

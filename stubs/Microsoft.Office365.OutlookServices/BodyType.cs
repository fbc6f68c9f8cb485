// Stand-in for Microsoft.Office365.OutlookServices (the Outlook REST client of Office 365, a server; no package is served):
// the format of a body.
namespace Microsoft.Office365.OutlookServices
{
    public enum BodyType
    {
        Text,
        HTML
    }
}

// Stand-in for Microsoft.Office365.OutlookServices (the Outlook REST client of Office 365, a server; no package is served):
// the body of an event.
namespace Microsoft.Office365.OutlookServices
{
    public class ItemBody
    {
        public BodyType ContentType { get; set; }
        public string Content { get; set; }
    }
}

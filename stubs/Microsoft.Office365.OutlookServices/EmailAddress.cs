// Stand-in for Microsoft.Office365.OutlookServices (the Outlook REST client of Office 365, a server; no package is served):
// an e-mail address.
namespace Microsoft.Office365.OutlookServices
{
    public class EmailAddress
    {
        public string Address { get; set; }
        public string Name { get; set; }
    }
}

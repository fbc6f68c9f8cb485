// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data; Exchange is a server and no package is served):
// an item's importance.
namespace Microsoft.Exchange.WebServices.Data
{
    public enum Importance
    {
        Low,
        Normal,
        High
    }
}

// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data; Exchange is a server and no package is served):
// the format of an item's body.
namespace Microsoft.Exchange.WebServices.Data
{
    public enum BodyType
    {
        HTML,
        Text
    }
}

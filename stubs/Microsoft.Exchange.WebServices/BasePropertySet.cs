// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data; Exchange is a server and no package is served):
// the properties a property set starts from.
namespace Microsoft.Exchange.WebServices.Data
{
    public enum BasePropertySet
    {
        IdOnly,
        FirstClassProperties
    }
}

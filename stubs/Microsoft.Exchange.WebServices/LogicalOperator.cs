// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data; Exchange is a server and no package is served):
// how the filters of a collection combine.
namespace Microsoft.Exchange.WebServices.Data
{
    public enum LogicalOperator
    {
        And,
        Or
    }
}

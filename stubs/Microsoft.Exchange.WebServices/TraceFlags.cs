// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data; Exchange is a server and no package is served):
// what a service traces; the stand-in has no wire to trace.
namespace Microsoft.Exchange.WebServices.Data
{
    public enum TraceFlags
    {
        None = 0,
        All = 1
    }
}

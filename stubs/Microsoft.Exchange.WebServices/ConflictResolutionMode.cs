// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data; Exchange is a server and no package is served):
// how an update meets changes made meanwhile; the stand-in's last update wins.
namespace Microsoft.Exchange.WebServices.Data
{
    public enum ConflictResolutionMode
    {
        NeverOverwrite,
        AutoResolve,
        AlwaysOverwrite
    }
}

// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data; Exchange is a server and no package is served):
// whom a deleted meeting's cancellation is sent to; the stand-in has no transport and sends nothing.
namespace Microsoft.Exchange.WebServices.Data
{
    public enum SendCancellationsMode
    {
        SendToNone,
        SendOnlyToAll,
        SendToAllAndSaveCopy
    }
}

// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data; Exchange is a server and no package is served):
// whom a changed meeting is sent to; the stand-in has no transport and sends nothing.
namespace Microsoft.Exchange.WebServices.Data
{
    public enum SendInvitationsOrCancellationsMode
    {
        SendToNone,
        SendOnlyToAll,
        SendOnlyToChanged,
        SendToAllAndSaveCopy,
        SendToChangedAndSaveCopy
    }
}

// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data; Exchange is a server and no package is served):
// how an item is deleted: removed (HardDelete) or moved to Deleted Items.
namespace Microsoft.Exchange.WebServices.Data
{
    public enum DeleteMode
    {
        HardDelete,
        SoftDelete,
        MoveToDeletedItems
    }
}

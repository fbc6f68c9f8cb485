// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data; Exchange is a server and no package is served):
// how many items a search returns, and with which properties.
namespace Microsoft.Exchange.WebServices.Data
{
    public class ItemView
    {
        public ItemView(int pageSize)
        {
            PageSize = pageSize;
        }

        public int PageSize { get; private set; }

        public PropertySet PropertySet { get; set; }
    }
}

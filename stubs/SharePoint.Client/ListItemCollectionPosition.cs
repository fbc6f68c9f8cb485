// Stand-in for Microsoft.SharePoint.Client (CSOM): where the next page of a CAML query starts.
namespace Microsoft.SharePoint.Client
{
    public class ListItemCollectionPosition
    {
        public string PagingInfo { get; set; }
    }
}

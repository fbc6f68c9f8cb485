// Stand-in for Microsoft.SharePoint.Client (CSOM): a CAML query on an in-memory list.
namespace Microsoft.SharePoint.Client
{
    public class CamlQuery
    {
        public string ViewXml { get; set; }
        public string FolderServerRelativeUrl { get; set; }
        public ListItemCollectionPosition ListItemCollectionPosition { get; set; }

        public static CamlQuery CreateAllItemsQuery()
        {
            return new CamlQuery { ViewXml = "<View Scope='RecursiveAll'><Query></Query></View>" };
        }
    }
}

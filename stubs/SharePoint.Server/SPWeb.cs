// Stand-in for Microsoft.SharePoint (server object model): a web of a site collection with its activated features.
namespace Microsoft.SharePoint
{
    public class SPWeb
    {
        public SPWeb(SPSite site)
        {
            Site = site;
            Features = new SPFeatureCollection(this);
        }

        public SPSite Site { get; private set; }

        public SPFeatureCollection Features { get; private set; }

        public void Update()
        {
        }
    }
}

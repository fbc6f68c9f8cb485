// Stand-in for Microsoft.SharePoint (server object model): the site the current request runs in.
namespace Microsoft.SharePoint
{
    public class SPContext
    {
        public SPContext(SPSite site)
        {
            Site = site;
        }

        public static SPContext Current { get; set; }

        public SPSite Site { get; private set; }
    }
}

// Stand-in for Microsoft.SharePoint.Client (CSOM): an in-memory SharePoint web.
namespace Microsoft.SharePoint.Client
{
    public class Web : ClientObject
    {
        internal Web(ClientRuntimeContext context, string url) : base(context)
        {
            Url = url;
        }

        public string Url { get; private set; }

        public List GetList(string strListUrl)
        {
            return new List(Context, strListUrl);
        }
    }
}

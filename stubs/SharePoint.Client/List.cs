// Stand-in for Microsoft.SharePoint.Client (CSOM): an in-memory SharePoint list.
namespace Microsoft.SharePoint.Client
{
    public class List : ClientObject
    {
        internal List(ClientRuntimeContext context, string url) : base(context)
        {
            Url = url;
        }

        internal string Url { get; private set; }
    }
}

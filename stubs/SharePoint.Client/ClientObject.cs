// Stand-in for Microsoft.SharePoint.Client (CSOM): an in-memory SharePoint. Base of every client object.
namespace Microsoft.SharePoint.Client
{
    public class ClientObject
    {
        protected ClientObject(ClientRuntimeContext context)
        {
            Context = context;
        }

        public ClientRuntimeContext Context { get; private set; }

        public bool? ServerObjectIsNull { get; protected set; }
    }
}

// Stand-in for Microsoft.SharePoint.Client (CSOM): an in-memory SharePoint. A context opens the web at its URL.
using System;

namespace Microsoft.SharePoint.Client
{
    public class ClientContext : ClientRuntimeContext
    {
        public ClientContext(string webFullUrl) : base(webFullUrl)
        {
            Web = new Web(this, Url);
        }

        public ClientContext(Uri webFullUrl) : this(webFullUrl.AbsoluteUri)
        {
        }

        public Web Web { get; private set; }
    }
}

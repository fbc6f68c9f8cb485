// Stand-in for Microsoft.SharePoint.Client (CSOM): an in-memory SharePoint. A context opens the web at its URL in
// the process-wide farm.
using System;
using Microsoft.SharePoint.Client.Farm;

namespace Microsoft.SharePoint.Client
{
    public class ClientContext : ClientRuntimeContext
    {
        public ClientContext(string webFullUrl) : base(webFullUrl)
        {
            var node = FarmStore.OpenWeb(Url);
            Web = new Web(this, () => node);
            Site = new Site(this, FarmStore.TopWeb(node));
        }

        public ClientContext(Uri webFullUrl) : this(webFullUrl.AbsoluteUri)
        {
        }

        public Web Web { get; private set; }

        public Site Site { get; private set; }

        public Version ServerVersion
        {
            get { return ServerLibraryVersion; }
        }
    }
}

// Stand-in for Microsoft.SharePoint (server object model): the tenant a site collection belongs to (the stand-in farm has none).
using System;

namespace Microsoft.SharePoint
{
    public class SPSiteSubscription
    {
        public Guid Id { get; private set; }
    }
}

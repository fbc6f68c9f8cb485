// Stand-in for Microsoft.SharePoint.Client (CSOM): what a web knows of another web.
using System;
using Microsoft.SharePoint.Client.Farm;

namespace Microsoft.SharePoint.Client
{
    public class WebInformation : ClientObject
    {
        internal WebInformation(ClientRuntimeContext context, Func<object> resolver) : base(context, resolver)
        {
        }

        public string ServerRelativeUrl { get { return NodeAs<WebNode>().ServerRelativeUrl; } }
    }
}

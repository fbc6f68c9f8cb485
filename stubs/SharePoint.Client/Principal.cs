// Stand-in for Microsoft.SharePoint.Client (CSOM): a user or group of an in-memory web.
using System;
using Microsoft.SharePoint.Client.Farm;

namespace Microsoft.SharePoint.Client
{
    public class Principal : ClientObject
    {
        internal Principal(ClientRuntimeContext context, Func<object> resolver) : base(context, resolver)
        {
        }

        internal PrincipalNode Node
        {
            get { return NodeAs<PrincipalNode>(); }
        }

        public int Id { get { return Node.Id; } }
        public string LoginName { get { return Node.LoginName; } }
        public string Title { get { return Node.Title; } }
    }
}

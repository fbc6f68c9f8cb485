// Stand-in for Microsoft.SharePoint.Client (CSOM): an object of the in-memory SharePoint that carries permissions.
using System;
using Microsoft.SharePoint.Client.Farm;

namespace Microsoft.SharePoint.Client
{
    public partial class SecurableObject : ClientObject
    {
        internal SecurableObject(ClientRuntimeContext context, Func<object> resolver) : base(context, resolver)
        {
        }

        public bool HasUniqueRoleAssignments
        {
            get { return NodeAs<ISecurableNode>().HasUniqueRoleAssignments; }
        }
    }
}

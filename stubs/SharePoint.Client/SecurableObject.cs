// Stand-in for Microsoft.SharePoint.Client (CSOM): an object of the in-memory SharePoint that carries permissions.
using System;

namespace Microsoft.SharePoint.Client
{
    public partial class SecurableObject : ClientObject
    {
        internal SecurableObject(ClientRuntimeContext context, Func<object> resolver) : base(context, resolver)
        {
        }
    }
}

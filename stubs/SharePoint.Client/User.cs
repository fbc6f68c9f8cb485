// Stand-in for Microsoft.SharePoint.Client (CSOM): a user of an in-memory web.
using System;

namespace Microsoft.SharePoint.Client
{
    public class User : Principal
    {
        internal User(ClientRuntimeContext context, Func<object> resolver) : base(context, resolver)
        {
        }

        public string Email { get { return Node.Email; } }
    }
}

// Stand-in for Microsoft.SharePoint.Client (CSOM): a SharePoint group of an in-memory web.
using System;

namespace Microsoft.SharePoint.Client
{
    public partial class Group : Principal
    {
        internal Group(ClientRuntimeContext context, Func<object> resolver) : base(context, resolver)
        {
        }

        public UserCollection Users
        {
            get { return new UserCollection(Context, () => Node.Users); }
        }
    }
}

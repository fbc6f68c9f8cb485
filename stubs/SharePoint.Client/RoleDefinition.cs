// Stand-in for Microsoft.SharePoint.Client (CSOM): a permission level of an in-memory web.
using System;

namespace Microsoft.SharePoint.Client
{
    public class RoleDefinition : ClientObject
    {
        internal RoleDefinition(ClientRuntimeContext context, Func<object> resolver) : base(context, resolver)
        {
        }

        public string Name
        {
            get { return NodeAs<string>(); }
        }

        public RoleType RoleTypeKind
        {
            get { return Name == "Full Control" ? RoleType.Administrator : RoleType.None; }
        }
    }
}

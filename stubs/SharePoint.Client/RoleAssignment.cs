// Stand-in for Microsoft.SharePoint.Client (CSOM): the roles a user or group has on an object of the in-memory
// SharePoint; bindings removed are written by Update at ExecuteQuery.
using System;
using System.Linq;
using Microsoft.SharePoint.Client.Farm;

namespace Microsoft.SharePoint.Client
{
    public class RoleAssignment : ClientObject
    {
        private readonly Func<ISecurableNode> owner;
        private RoleDefinitionBindingCollection bindings;

        internal RoleAssignment(ClientRuntimeContext context, Func<ISecurableNode> owner, Func<object> resolver) : base(context, resolver)
        {
            this.owner = owner;
        }

        private RoleAssignmentNode Node
        {
            get { return NodeAs<RoleAssignmentNode>(); }
        }

        public RoleDefinitionBindingCollection RoleDefinitionBindings
        {
            get { return bindings ?? (bindings = new RoleDefinitionBindingCollection(Context, Node.Roles.ToList())); }
        }

        public void Update()
        {
            var roles = RoleDefinitionBindings.Names.ToList();
            Context.AddQuery(() => Node.Roles = roles);
        }

        public void DeleteObject()
        {
            Context.AddQuery(() => RoleAssignments.Own(owner()).Remove(Node));
        }
    }
}

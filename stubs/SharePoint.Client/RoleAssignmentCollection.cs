// Stand-in for Microsoft.SharePoint.Client (CSOM): the role assignments of an object of the in-memory SharePoint.
using System;
using System.Linq;
using Microsoft.SharePoint.Client.Farm;

namespace Microsoft.SharePoint.Client
{
    public class RoleAssignmentCollection : ClientObjectCollection<RoleAssignment>
    {
        private readonly Func<ISecurableNode> owner;

        internal RoleAssignmentCollection(ClientRuntimeContext context, Func<ISecurableNode> owner)
            : base(context, () => RoleAssignments.Effective(owner()).Select(a => new RoleAssignment(context, owner, () => a)).ToList())
        {
            this.owner = owner;
        }

        public RoleAssignment GetByPrincipal(Principal principalToFind)
        {
            return new RoleAssignment(Context, owner, () =>
            {
                var assignment = RoleAssignments.Effective(owner()).FirstOrDefault(a => a.Principal == principalToFind.Node);
                if (assignment == null) throw ServerErrors.Argument("Can not find the principal with id: " + principalToFind.Id + ".");
                return assignment;
            });
        }

        /// <summary>
        /// Gives a user or group roles on an object with its own permissions.
        /// </summary>
        public RoleAssignment Add(Principal principal, RoleDefinitionBindingCollection roleBindings)
        {
            RoleAssignmentNode added = null;
            Context.AddQuery(() =>
            {
                var node = owner();
                if (!node.HasUniqueRoleAssignments) throw ServerErrors.Argument("This operation is not allowed on an object that inherits permissions.");
                var assignments = RoleAssignments.Own(node);
                added = assignments.FirstOrDefault(a => a.Principal == principal.Node);
                if (added == null) assignments.Add(added = new RoleAssignmentNode(principal.Node, new string[0]));
                added.Roles = added.Roles.Union(roleBindings.Names).ToList();
            });
            return new RoleAssignment(Context, owner, () => added);
        }
    }
}

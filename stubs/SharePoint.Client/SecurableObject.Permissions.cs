// Stand-in for Microsoft.SharePoint.Client (CSOM): the role assignments of an object of the in-memory SharePoint and
// their inheritance.
using Microsoft.SharePoint.Client.Farm;

namespace Microsoft.SharePoint.Client
{
    public partial class SecurableObject
    {
        public RoleAssignmentCollection RoleAssignments
        {
            get { return new RoleAssignmentCollection(Context, NodeAs<ISecurableNode>); }
        }

        /// <summary>
        /// Stops inheriting; the objects below keep their own permissions (clearSubscopes is not followed).
        /// </summary>
        public void BreakRoleInheritance(bool copyRoleAssignments, bool clearSubscopes)
        {
            // CSOM makes the objects below inherit again when clearSubscopes is true.
            Context.AddQuery(() => Farm.RoleAssignments.Break(NodeAs<ISecurableNode>(), copyRoleAssignments));
        }

        public void ResetRoleInheritance()
        {
            Context.AddQuery(() => Farm.RoleAssignments.Reset(NodeAs<ISecurableNode>()));
        }
    }
}

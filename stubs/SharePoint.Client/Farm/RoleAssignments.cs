// Stand-in for SharePoint itself (the server behind Microsoft.SharePoint.Client): the role assignments of webs, lists
// and items. An object with unique role assignments keeps its own; any other shows those of its parent (an item's
// list, a list's web, a web's parent web).
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Microsoft.SharePoint.Client.Farm
{
    internal static class RoleAssignments
    {
        private static readonly ConditionalWeakTable<ISecurableNode, List<RoleAssignmentNode>> own = new ConditionalWeakTable<ISecurableNode, List<RoleAssignmentNode>>();

        public static List<RoleAssignmentNode> Own(ISecurableNode node)
        {
            return own.GetValue(node, n => new List<RoleAssignmentNode>());
        }

        public static List<RoleAssignmentNode> Effective(ISecurableNode node)
        {
            var parent = Parent(node);
            return node.HasUniqueRoleAssignments || parent == null ? Own(node) : Effective(parent);
        }

        /// <summary>
        /// Gives the object its own role assignments: a copy of those it inherited, or none.
        /// </summary>
        public static void Break(ISecurableNode node, bool copyRoleAssignments)
        {
            if (node.HasUniqueRoleAssignments) return;
            var inherited = copyRoleAssignments ? Effective(node).Select(a => new RoleAssignmentNode(a.Principal, a.Roles)).ToList() : new List<RoleAssignmentNode>();
            Own(node).Clear();
            Own(node).AddRange(inherited);
            node.HasUniqueRoleAssignments = true;
        }

        public static void Reset(ISecurableNode node)
        {
            Own(node).Clear();
            node.HasUniqueRoleAssignments = false;
        }

        private static ISecurableNode Parent(ISecurableNode node)
        {
            var item = node as ItemNode;
            if (item != null) return item.List;
            var list = node as ListNode;
            return list != null ? list.Web : FarmStore.FindParent((WebNode)node);
        }
    }
}

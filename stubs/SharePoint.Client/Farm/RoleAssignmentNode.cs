// Stand-in for SharePoint itself (the server behind Microsoft.SharePoint.Client): the roles a user or group has on a
// web, list or item.
using System.Collections.Generic;

namespace Microsoft.SharePoint.Client.Farm
{
    internal class RoleAssignmentNode
    {
        public RoleAssignmentNode(PrincipalNode principal, IEnumerable<string> roles)
        {
            Principal = principal;
            Roles = new List<string>(roles);
        }

        public PrincipalNode Principal { get; }
        public List<string> Roles { get; set; }
    }
}

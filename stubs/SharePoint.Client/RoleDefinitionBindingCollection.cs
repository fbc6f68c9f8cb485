// Stand-in for Microsoft.SharePoint.Client (CSOM): the roles (permission levels) bound to a role assignment.
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Client
{
    public class RoleDefinitionBindingCollection : ClientObjectCollection<RoleDefinition>
    {
        private readonly List<string> names;

        public RoleDefinitionBindingCollection(ClientRuntimeContext context) : this(context, new List<string>())
        {
        }

        internal RoleDefinitionBindingCollection(ClientRuntimeContext context, List<string> names)
            : base(context, () => names.Select(n => new RoleDefinition(context, () => n)).ToList())
        {
            this.names = names;
        }

        internal IEnumerable<string> Names
        {
            get { return names; }
        }

        public void Add(RoleDefinition roleDefinition)
        {
            names.Add(roleDefinition.Name);
        }

        public void Remove(RoleDefinition roleDefinition)
        {
            names.Remove(roleDefinition.Name);
        }
    }
}

// Stand-in for Microsoft.SharePoint.Client (CSOM): the permission levels of an in-memory web.
using System;
using System.Linq;
using Microsoft.SharePoint.Client.Farm;

namespace Microsoft.SharePoint.Client
{
    public class RoleDefinitionCollection : ClientObjectCollection<RoleDefinition>
    {
        private readonly Func<WebNode> web;

        internal RoleDefinitionCollection(ClientRuntimeContext context, Func<WebNode> web)
            : base(context, () => web().RoleDefinitions.Select(n => new RoleDefinition(context, () => n)).ToList())
        {
            this.web = web;
        }

        public RoleDefinition GetByName(string name)
        {
            return new RoleDefinition(Context, () =>
            {
                var found = web().RoleDefinitions.FirstOrDefault(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
                if (found == null) throw ServerErrors.Argument(string.Format("Permission level '{0}' does not exist.", name));
                return found;
            });
        }
    }
}

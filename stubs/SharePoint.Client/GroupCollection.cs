// Stand-in for Microsoft.SharePoint.Client (CSOM): the SharePoint groups of an in-memory web.
using System;
using System.Linq;
using Microsoft.SharePoint.Client.Farm;

namespace Microsoft.SharePoint.Client
{
    public class GroupCollection : ClientObjectCollection<Group>
    {
        private readonly WebNode web;

        internal GroupCollection(ClientRuntimeContext context, WebNode web)
            : base(context, () => web.Principals.Where(p => p.IsGroup).Select(g => new Group(context, () => g)).ToList())
        {
            this.web = web;
        }

        public Group GetByName(string name)
        {
            return new Group(Context, () =>
            {
                var group = web.Principals.FirstOrDefault(p => p.IsGroup && string.Equals(p.Title, name, StringComparison.OrdinalIgnoreCase));
                if (group == null) throw ServerErrors.PrincipalNotFound(name);
                return group;
            });
        }
    }
}

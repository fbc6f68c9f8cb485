// Stand-in for Microsoft.SharePoint.Client (CSOM): the users of an in-memory web or group.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client.Farm;

namespace Microsoft.SharePoint.Client
{
    public class UserCollection : ClientObjectCollection<User>
    {
        private readonly Func<IEnumerable<PrincipalNode>> users;

        internal UserCollection(ClientRuntimeContext context, Func<IEnumerable<PrincipalNode>> users)
            : base(context, () => users().Select(u => new User(context, () => u)).ToList())
        {
            this.users = users;
        }

        public User GetByEmail(string emailAddress)
        {
            return Find(u => string.Equals(u.Email, emailAddress, StringComparison.OrdinalIgnoreCase), emailAddress);
        }

        public User GetById(int id)
        {
            return Find(u => u.Id == id, id.ToString());
        }

        public User GetByLoginName(string loginName)
        {
            return Find(u => string.Equals(u.LoginName, loginName, StringComparison.OrdinalIgnoreCase), loginName);
        }

        private User Find(Func<PrincipalNode, bool> match, string name)
        {
            return new User(Context, () =>
            {
                var user = users().FirstOrDefault(match);
                if (user == null) throw ServerErrors.PrincipalNotFound(name);
                return user;
            });
        }
    }
}

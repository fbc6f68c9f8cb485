using System;
using System.Collections.Generic;
using System.Linq;
using FenmeBex.Activities.Common;
using Microsoft.SharePoint.Client;

namespace WelteNo
{
    /// <summary>
    /// Reads an access list ("group;DOMAIN\user;...") into the site's groups and users it names.
    /// </summary>
    public class AclTokenizer
    {
        private readonly ClientContext context;

        public AclTokenizer(ClientContext context)
        {
            this.context = context ?? throw new ArgumentNullException(nameof(context));
        }

        public IEnumerable<AclToken> ResolveToken(string acl)
        {
            return acl.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(t => Resolve(t.Trim())).ToList();
        }

        /// <summary>
        /// A site group of that name, else the user with that login.
        /// </summary>
        private AclToken Resolve(string token)
        {
            foreach (var find in new Func<Principal>[] { () => context.Web.SiteGroups.GetByName(token), () => context.Web.EnsureUser(token) })
            {
                try
                {
                    var principal = find();
                    RetryableClientQuery.ExecuteQuery(context, () => context.Load(principal));
                    return new AclToken(principal.Title, principal);
                }
                catch (ServerException)
                {
                }
            }
            return new AclToken(null, null);
        }
    }
}

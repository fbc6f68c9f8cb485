// Stand-in for MailChimp.Net (MailChimp API 3.0 client; not served): the members of an audience, each at the MD5 of its lower-case address.
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using MailChimp.Net.Core;
using MailChimp.Net.Models;

namespace MailChimp.Net
{
    public class MemberLogic
    {
        private readonly ApiConnection api;

        internal MemberLogic(ApiConnection api)
        {
            this.api = api;
        }

        public Task<Member> AddOrUpdateAsync(string listId, Member member)
        {
            return api.SendAsync<Member>(HttpMethod.Put, MemberPath(listId, member.EmailAddress), member);
        }

        public Task<Member> GetAsync(string listId, string emailAddress, IEnumerable<string> fields)
        {
            return api.SendAsync<Member>(HttpMethod.Get, MemberPath(listId, emailAddress), null);
        }

        /// <summary>
        /// Whether the address is a member of the audience; an unsubscribed one counts as none when asked so.
        /// </summary>
        public async Task<bool> ExistsAsync(string listId, string emailAddress, IEnumerable<string> fields, bool falseIfUnsubscribed)
        {
            try
            {
                var member = await GetAsync(listId, emailAddress, fields).ConfigureAwait(false);
                return !(falseIfUnsubscribed && member.Status == Status.Unsubscribed);
            }
            catch (MailChimpNotFoundException)
            {
                return false;
            }
        }

        public Task DeleteAsync(string listId, string emailAddress)
        {
            return api.SendAsync<object>(HttpMethod.Delete, MemberPath(listId, emailAddress), null);
        }

        internal static string MemberPath(string listId, string emailAddress)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(emailAddress.ToLowerInvariant()));
                return "lists/" + listId + "/members/" + string.Concat(hash.Select(b => b.ToString("x2")));
            }
        }
    }
}

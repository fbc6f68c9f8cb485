using System.Linq;
using System.Threading.Tasks;
using MailChimp.Net;
using MailChimp.Net.Models;

namespace WelteNo.Common
{
    /// <summary>
    /// The MailChimp API 3.0 of the account's data center (the API key ends with it, "…-us1"): lists and their members,
    /// through MailChimp.Net.
    /// </summary>
    public class MailChimpApiClient
    {
        private readonly MailChimpManager manager;

        public MailChimpApiClient(string apiKey)
        {
            manager = new MailChimpManager(apiKey);
        }

        public async Task<MailChimpListCollection> RetrieveLists()
        {
            var lists = await manager.Lists.GetAllAsync(null).ConfigureAwait(false);
            return new MailChimpListCollection { data = lists.Select(l => new MailChimpListData { id = l.Id, name = l.Name }).ToList() };
        }

        public async Task<MailChimpMemberData> RetrieveListMember(string listId, string emailAddress)
        {
            var member = await manager.Members.GetAsync(listId, emailAddress, null).ConfigureAwait(false);
            return new MailChimpMemberData { email_address = member.EmailAddress, status = member.Status.ToString().ToLowerInvariant() };
        }

        /// <summary>
        /// Subscribes the address: adds it to the list, or subscribes the existing member again.
        /// </summary>
        public void AddUpdateListMember(string listId, MailChimpMemberData memberData, bool isExistingMember)
        {
            var member = new Member { EmailAddress = memberData.email_address, EmailType = memberData.email_type, Status = Status.Subscribed };
            manager.Members.AddOrUpdateAsync(listId, member).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Deletes the member (deleteCompletely 1) or marks it unsubscribed.
        /// </summary>
        public Task RemoveListMember(string listId, string emailAddress, int deleteCompletely, int sendGoodbye, int notify)
        {
            if (deleteCompletely == 1)
            {
                return manager.Members.DeleteAsync(listId, emailAddress);
            }
            return manager.Members.AddOrUpdateAsync(listId, new Member { EmailAddress = emailAddress, Status = Status.Unsubscribed });
        }
    }
}

/*
 * Removes an email address from a MailChimp list found by name. Three integer options for
 * deletion, goodbye mail and notification are passed straight through to the client. The flow
 * matches the subscribe action up to the list lookup: validate, fetch the lists, pick the exact
 * name match, then call RemoveListMember with the list id and the address. A failure from the
 * remove call propagates, and no success result is returned.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using FenmeBex.Activities.Common;
using WelteNo.Common;

namespace WelteNo
{
    #region UnsubscribeFromMailChimpList
    #region UnsubscribeFromMailChimpListInput
    public class UnsubscribeFromMailChimpListInput : WFActionInput
    {

        public string Email { get; set; }

        public string ListName { get; set; }

        public string ApiKey { get; set; }

        /// <summary>
        /// This integer flag is passed unchanged to RemoveListMember, and no range or value check
        /// is made on it here; the same holds for SendGoodbye and Notify.
        /// </summary>
        public int DeleteCompletely { get; set; }

        public int SendGoodbye { get; set; }

        public int Notify { get; set; }
    }
    #endregion


    #region UnsubscribeFromMailChimpListOutput
    public class UnsubscribeFromMailChimpListOutput : WFActionOutput
    {

    }
    #endregion


    #region UnsubscribeFromMailChimpList
    [WFAction(ID = "{852F2713-4DD7-46A9-8D08-AB2C43DFB782}")]
    public class UnsubscribeFromMailChimpList : DirectActionWF<UnsubscribeFromMailChimpListInput, UnsubscribeFromMailChimpListOutput>
    {
        public string Email { get; protected set; }
        public string ListName { get; protected set; }
        public string ApiKey { get; protected set; }
        public int DeleteCompletely { get; protected set; }
        public int SendGoodbye { get; protected set; }
        public int Notify { get; protected set; }

        public UnsubscribeFromMailChimpList(UnsubscribeFromMailChimpListInput input) : base(input)
        {
            this.Email = input.Email;
            this.ListName = input.ListName;
            this.ApiKey = input.ApiKey;
            this.DeleteCompletely = input.DeleteCompletely;
            this.SendGoodbye = input.SendGoodbye;
            this.Notify = input.Notify;
        }


        /// <summary>
        /// The checks run in the order ListName, ApiKey, then Email, and only null or empty values
        /// fail.
        /// </summary>
        protected void ValidateArguments()
        {
            if (String.IsNullOrEmpty(ListName))
            {
                throw new ParameterEmptyException("ListName");
            }
            if (String.IsNullOrEmpty(ApiKey))
            {
                throw new ParameterEmptyException("ApiKey");
            }
            if (String.IsNullOrEmpty(Email))
            {
                throw new ParameterEmptyException("Email");
            }
        }

        protected override async Task<UnsubscribeFromMailChimpListOutput> ActionBody()
        {
            ValidateArguments();
            var emailAddress = Email;
            var mailChimpListName = ListName;

            var result = new UnsubscribeFromMailChimpListOutput { Succeded = true };

            var mailChimpClient = new MailChimpApiClient(ApiKey);
            try
            {
                var memberData = new MailChimpMemberData
                {
                    email_address = emailAddress
                };

                // Name matching is exact and case-sensitive. No match throws
                // MailChimpInaccessibleListException, and duplicate names make SingleOrDefault
                // throw InvalidOperationException.
                var mailChimpList =
                    (await
                     mailChimpClient.RetrieveLists()).data
                        .SingleOrDefault(list => list.name == mailChimpListName);

                if (mailChimpList == null)
                {
                    throw new MailChimpInaccessibleListException(mailChimpListName);
                }
                else
                {
                    var listId = mailChimpList.id;

                    MailChimpMemberData subscriberData = null;
                    try
                    {
                        // A failing member lookup is ignored, so the removal is still attempted
                        // for an address that could not be read.
                        subscriberData = await mailChimpClient.RetrieveListMember(listId, emailAddress);
                    }
                    catch (Exception ex)
                    { }

                    try
                    {
                        // The removal is awaited, so an error from it reaches the caller and the
                        // success result is not returned.
                        await mailChimpClient.RemoveListMember(listId, emailAddress,
                           DeleteCompletely, SendGoodbye, Notify);
                        result.Succeded = true;
                    }
                    catch (Exception ex)
                    { throw; }

                    
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return await Task.FromResult(result);
        }
    }
    #endregion
    #endregion
}

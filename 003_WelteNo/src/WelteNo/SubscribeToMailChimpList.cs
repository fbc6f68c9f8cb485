/*
 * Subscribes an email address to a MailChimp list found by name, using MailChimpApiClient. The
 * action validates the three inputs, fetches all lists and picks the one whose name matches
 * exactly, then looks up the address on that list. An address already in subscribed status is left
 * alone. An existing record in any other status is re-added with the update flag set, and an
 * unknown address is added as a new HTML-format member. Success is reported in each case that gets
 * past the list lookup.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using FenmeBex.Activities.Common;
using WelteNo.Common;

namespace WelteNo
{
    #region SubscribeToMailChimpList
    #region SubscribeToMailChimpListInput
    public class SubscribeToMailChimpListInput : WFActionInput
    {

        public string Email { get; set; }

        public string ListName { get; set; }

        public string ApiKey { get; set; }

    }
    #endregion


    #region SubscribeToMailChimpListOutput
    public class SubscribeToMailChimpListOutput : WFActionOutput
    {

    }
    #endregion


    #region SubscribeToMailChimpList
    [WFAction(ID = "{9AC9D30B-0518-4203-A28E-59CA75557B9F}")]
    public class SubscribeToMailChimpList : DirectActionWF<SubscribeToMailChimpListInput, SubscribeToMailChimpListOutput>
    {
        public string Email { get; protected set; }
        public string ListName { get; protected set; }
        public string ApiKey { get; protected set; }

        public SubscribeToMailChimpList(SubscribeToMailChimpListInput input) : base(input)
        {
            this.Email = input.Email;
            this.ListName = input.ListName;
            this.ApiKey = input.ApiKey;
        }


        protected void ValidateArguments()
        {
            // The checks run in the order ListName, ApiKey, Email, so only the first empty value
            // is reported, and whitespace-only values pass.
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

        protected override async Task<SubscribeToMailChimpListOutput> ActionBody()
        {
            ValidateArguments();
            var emailAddress = Email;
            var mailChimpListName = ListName;

            var result = new SubscribeToMailChimpListOutput { Succeded = true };

            var mailChimpClient = new MailChimpApiClient(ApiKey);
            try
            {
                var memberData = new MailChimpMemberData
                                     {
                                         email_address = emailAddress,
                                         email_type = MailChimpEmailType.html.ToString()
                                     };

                // Name matching is exact and case-sensitive. No match throws
                // MailChimpInaccessibleListException, and two lists with the same name make
                // SingleOrDefault throw InvalidOperationException.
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

                    // check if the current email address is active list member and has been subscribed
                    MailChimpMemberData subscriberData = null;
                    var isSubscriberActive = false;
                    var isSubscriberRecordExist = false;
                    try
                    {
                        // The record-exists flag is set only after this call returns, so a lookup
                        // that throws leaves both flags false.
                        subscriberData = await mailChimpClient.RetrieveListMember(listId, emailAddress);
                        isSubscriberRecordExist = true;

                        // Any status text other than the text of subscribed counts as inactive and
                        // leads to a resubscribe.
                        if (subscriberData.status == MailChimpMemberStatus.subscribed.ToString())
                        {
                            isSubscriberActive = true;
                            WriteToLog("Subscriber is already active, no need to subscribe it.");
                        }
                        else
                        {
                            isSubscriberActive = false;
                            WriteToLog("Subscriber is inactive.");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Every exception from the lookup is taken to mean the address is not on
                        // the list, not only a not-found reply, so a fresh add follows.
                        WriteToLog("Subscriber record does not exist.");
                    }

                    if (!isSubscriberActive)
                    {
                        if (isSubscriberRecordExist)
                        {
                            WriteToLog("Resubscribing the subscriber.");

                            // The third argument is true for an existing record and false for a
                            // new one. The same member data, the address and the html type, is
                            // sent either way.
                            mailChimpClient.AddUpdateListMember(listId, memberData, true);
                            result.Succeded = true;
                        }
                        else
                        {
                            WriteToLog("Subscribing the subscriber.");

                            mailChimpClient.AddUpdateListMember(listId, memberData, false);
                            result.Succeded = true;
                        }
                    }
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

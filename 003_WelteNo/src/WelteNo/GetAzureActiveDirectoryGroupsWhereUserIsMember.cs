/*
 * Lists the Azure Active Directory groups a user belongs to and returns them as a dictionary keyed
 * by position. After restoring the stored token and validating, ActionBody asks the Client for the
 * groups. It then copies each returned string into the dictionary in enumeration order.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using WelteNo.Common.AzureActiveDirectory;

namespace WelteNo
{
    public class GetAzureActiveDirectoryGroupsWhereUserIsMemberInput : WFActionInput
    {
        public string UserPrincipalName { get; set; }
    }

    public class GetAzureActiveDirectoryGroupsWhereUserIsMemberOutput : WFActionOutput
    {
        public Dictionary<String, String> OutputGroups { get; set; }
    }

    [WFAction(ID = "{75DD2507-CE3D-4705-AFD7-2C90AC558C02}")]
    public class GetAzureActiveDirectoryGroupsWhereUserIsMember : DirectActionWF<GetAzureActiveDirectoryGroupsWhereUserIsMemberInput, GetAzureActiveDirectoryGroupsWhereUserIsMemberOutput>
    {
        public string UserPrincipalName { get; set; }

        [WFStoreProperty]
        public string TokenAAD { get; set; }

        public GetAzureActiveDirectoryGroupsWhereUserIsMember(GetAzureActiveDirectoryGroupsWhereUserIsMemberInput input) : base(input)
        {
            this.UserPrincipalName = input.UserPrincipalName;
        }

        protected void ValidateArguments()
        {
            if (string.IsNullOrWhiteSpace(this.TokenAAD))
            {
                throw new HweException("For using this action you need specify token for Azure Active Directory");
            }

            if (string.IsNullOrWhiteSpace(this.UserPrincipalName))
            {
                throw new ParameterEmptyException("UserPrincipalName");
            }
        }

        protected override async Task<GetAzureActiveDirectoryGroupsWhereUserIsMemberOutput> ActionBody()
        {
            this.RestoreStoreProperties();
            this.ValidateArguments();

            Client aadClient = new Client(this.TokenAAD);
            // The UPN is passed as given; unlike the attribute and user-creation actions, no '|'
            // prefix is stripped first.
            IEnumerable<String> groups = await aadClient.GetGroupsWhereUserIsMember(this.UserPrincipalName);
            Dictionary<String, String> outputGroups = new Dictionary<string, string> { };
            // Keys are "0", "1", "2" and so on in enumeration order, so groups A, B, C give
            // {"0":"A","1":"B","2":"C"}. Since the keys are distinct counters, duplicate group
            // strings never make Add throw, and an empty result gives an empty dictionary.
            Int32 i = 0;
            foreach (var group in groups)
            {
                outputGroups.Add(i.ToString(), group);
                i++;
            }
            return new GetAzureActiveDirectoryGroupsWhereUserIsMemberOutput
            {
                Succeded = true,
                OutputGroups = outputGroups
            };
        }
    }
}

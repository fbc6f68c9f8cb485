/*
 * Removes a user from an Azure Active Directory group as a workflow action. ActionBody restores
 * stored properties for TokenAAD and validates the inputs. It resolves the group to a GUID either
 * by parsing it or by looking it up by name, and resolves the user's id attribute. It then asks
 * the Client to remove that user from the group.
 */
using System;
using System.Threading.Tasks;
using System.ComponentModel;
using FenmeBex.Activities.Common;

namespace WelteNo
{
    using WelteNo.Common.AzureActiveDirectory;

    [DisplayName("Remove a member from an AAD group")]
    [Description("")]
    public class RemoveMemberFromAzureActiveDirectoryGroupInput : WFActionInput
    {
        [DisplayName("User principal name")]
        [Description("The user principal name (ex. user@domain.onmicrosoft.com).")]
        [Category("User settings")]
        public String UserPrincipalName { get; set; }

        [DisplayName("AAD Group Name or ID")]
        [Description("The AAD group name or it ID.")]
        [Category("Groups settings")]
        public String GroupNameOrID { get; set; }
    }

    public class RemoveMemberFromAzureActiveDirectoryGroupOutput : WFActionOutput
    {
        
    }

    [WFActionAttribute(ID = "{0667BAB9-4819-40E3-AB1F-C5BF7634CAB3}")]
    public class RemoveMemberFromAzureActiveDirectoryGroup : DirectActionWF<RemoveMemberFromAzureActiveDirectoryGroupInput, RemoveMemberFromAzureActiveDirectoryGroupOutput>
    {
        public String UserPrincipalName { get; set; }

        public String GroupNameOrID { get; set; }

        [WFStoreProperty]
        public string TokenAAD { get; set; }

        public RemoveMemberFromAzureActiveDirectoryGroup(RemoveMemberFromAzureActiveDirectoryGroupInput input) : base(input)
        {
            UserPrincipalName = input.UserPrincipalName;
            GroupNameOrID = input.GroupNameOrID;
        }

        /// <summary>
        /// Only blankness is checked here; the principal name gets no '@' test and no '|' split
        /// before use.
        /// </summary>
        protected void ValidateArguments()
        {
            if (String.IsNullOrWhiteSpace(TokenAAD))
                throw new HweException("For using this action you need specify token for Azure Active Directory");

            if (string.IsNullOrWhiteSpace(UserPrincipalName))
                throw new ParameterEmptyException("UserPrincipalName");

            if (String.IsNullOrWhiteSpace(GroupNameOrID))
                throw new ParameterEmptyException("GroupNameOrID");
        }

        protected override async Task<RemoveMemberFromAzureActiveDirectoryGroupOutput> ActionBody()
        {
            RestoreStoreProperties();
            ValidateArguments();

            var aadClient = new Client(TokenAAD);

            Guid groupId;
            // A value that parses as a GUID is used directly as the group ID. Anything else, such
            // as "Sales", is treated as a group name and looked up.
            if (!Guid.TryParse(GroupNameOrID, out groupId))
            {
                var groupIdString = await aadClient.GetGroupIDByName(GroupNameOrID);
                // The Guid constructor throws if the lookup returns null or a string that is not a
                // GUID.
                groupId = new Guid(groupIdString);
            }

            // The user's "id" attribute is fetched so that the removal call works with an ID
            // rather than the principal name.
            var userId = await aadClient.GetUserAttribute(UserPrincipalName, "id");
            await aadClient.RemoveMemberFromGroup(userId, groupId);

            // Logs GroupNameOrID as entered, not the resolved GUID.
            WriteToLog("The specified account has been removed from group '{0}'.", GroupNameOrID);

            return new RemoveMemberFromAzureActiveDirectoryGroupOutput
            {
                Succeded = true
            };
        }
    }
}

/*
 * Adds a user to an Azure Active Directory group through the shared Client, using an access token
 * restored from the workflow's stored properties. ActionBody has to restore stored properties
 * before validating, because the token check reads TokenAAD, which the constructor never sets. The
 * group can be given as a GUID or as a display name; a name is first looked up to get an ID. The
 * user's "id" attribute is then fetched by UPN and passed, together with the group ID, to
 * AddMemberToGroup.
 */
using System;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using WelteNo.Common.AzureActiveDirectory;

namespace WelteNo
{
    public class AddMemberToAzureActiveDirectoryGroupInput : WFActionInput
    {
        public string UserPrincipalName { get; set; }
        public string GroupNameOrID { get; set; }
    }

    public class AddMemberToAzureActiveDirectoryGroupOutput : WFActionOutput
    {
    }

    [WFAction(ID = "{A0F11885-8B96-427F-BBC0-57D309A3A08F}")]
    public class AddMemberToAzureActiveDirectoryGroup : DirectActionWF<AddMemberToAzureActiveDirectoryGroupInput, AddMemberToAzureActiveDirectoryGroupOutput>
    {
        public string UserPrincipalName { get; set; }
        public string GroupNameOrID { get; set; }

        [WFStoreProperty]
        public string TokenAAD { get; set; }

        public AddMemberToAzureActiveDirectoryGroup(AddMemberToAzureActiveDirectoryGroupInput input) : base(input)
        {
            this.UserPrincipalName = input.UserPrincipalName;
            this.GroupNameOrID = input.GroupNameOrID;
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
            if (string.IsNullOrWhiteSpace(this.GroupNameOrID))
            {
                throw new ParameterEmptyException("GroupNameOrID");
            }
        }

        protected override async Task<AddMemberToAzureActiveDirectoryGroupOutput> ActionBody()
        {
            this.RestoreStoreProperties();
            this.ValidateArguments();

            Client aadClient = new Client(this.TokenAAD);
            // A value in GUID form is used directly. Anything else, such as "Sales", costs an
            // extra lookup call, and new Guid throws if that lookup's result is not itself a GUID.
            if (!Guid.TryParse(this.GroupNameOrID, out Guid groupId))
            {
                String groupIdStr = await aadClient.GetGroupIDByName(this.GroupNameOrID);
                groupId = new Guid(groupIdStr);
            }

            String userId = await aadClient.GetUserAttribute(this.UserPrincipalName, "id");

            await aadClient.AddMemberToGroup(userId, groupId);

            // The log repeats GroupNameOrID as given, so a group name is logged as the name, not
            // as the resolved ID.
            this.WriteToLog(String.Format("Member \"{0}\" was added to group \"{1}\".", this.UserPrincipalName, this.GroupNameOrID));
            return new AddMemberToAzureActiveDirectoryGroupOutput
            {
                Succeded = true
            };
        }
    }
}

/*
 * Looks up an Azure Active Directory group by display name and returns its ID in the output, using
 * a token restored from stored properties. RestoreStoreProperties has to run before
 * ValidateArguments, since only the restore fills TokenAAD. The ID string is returned as received
 * and is not parsed as a GUID.
 */
using System;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using WelteNo.Common.AzureActiveDirectory;

namespace WelteNo
{
    public class FindGroupInAzureActiveDirectoryInput : WFActionInput
    {
        public string GroupName { get; set; }
    }

    public class FindGroupInAzureActiveDirectoryOutput : WFActionOutput
    {
        public string GroupID { get; set; }
    }

    [WFAction(ID = "{D21E96A7-7641-4E66-8E05-8965608BDD64}")]
    public class FindGroupInAzureActiveDirectory : DirectActionWF<FindGroupInAzureActiveDirectoryInput, FindGroupInAzureActiveDirectoryOutput>
    {
        public string GroupName { get; set; }

        [WFStoreProperty]
        public string TokenAAD { get; set; }

        public FindGroupInAzureActiveDirectory(FindGroupInAzureActiveDirectoryInput input) : base(input)
        {
            this.GroupName = input.GroupName;
        }

        protected void ValidateArguments()
        {
            if (string.IsNullOrWhiteSpace(this.TokenAAD))
            {
                throw new HweException("For using this action you need specify token for Azure Active Directory");
            }

            if (string.IsNullOrWhiteSpace(this.GroupName))
            {
                throw new ParameterEmptyException("GroupName");
            }
        }

        protected override async Task<FindGroupInAzureActiveDirectoryOutput> ActionBody()
        {
            this.RestoreStoreProperties();
            this.ValidateArguments();

            Client aadClient = new Client(this.TokenAAD);
            // Whatever GetGroupIDByName returns, or throws, for a name with no match reaches the
            // caller unchanged; no check of it happens here.
            String groupId = await aadClient.GetGroupIDByName(this.GroupName);

            return new FindGroupInAzureActiveDirectoryOutput
            {
                Succeded = true,
                GroupID = groupId
            };
        }
    }
}

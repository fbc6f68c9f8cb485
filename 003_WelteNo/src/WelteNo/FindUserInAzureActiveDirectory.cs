using System;
using System.Linq;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using WelteNo.Common.AzureActiveDirectory;

namespace WelteNo
{
    public class FindUserInAzureActiveDirectoryInput : WFActionInput
    {
        public string UserName { get; set; }
    }

    public class FindUserInAzureActiveDirectoryOutput : WFActionOutput
    {
        public string UserPrincipalName { get; set; }
    }

    [WFAction(ID = "{5095D827-4101-423F-A166-9C017E838194}")]
    public class FindUserInAzureActiveDirectory : DirectActionWF<FindUserInAzureActiveDirectoryInput, FindUserInAzureActiveDirectoryOutput>
    {
        public string UserName { get; set; }

        [WFStoreProperty]
        public string TokenAAD { get; set; }

        public FindUserInAzureActiveDirectory(FindUserInAzureActiveDirectoryInput input) : base(input)
        {
            this.UserName = input.UserName;
        }

        protected void ValidateArguments()
        {
            if (string.IsNullOrWhiteSpace(this.TokenAAD))
            {
                throw new HweException("For using this action you need specify token for Azure Active Directory");
            }

            if (string.IsNullOrWhiteSpace(this.UserName))
            {
                throw new ParameterEmptyException("UserName");
            }
        }

        protected override async Task<FindUserInAzureActiveDirectoryOutput> ActionBody()
        {
            this.RestoreStoreProperties();
            this.ValidateArguments();

            String upn = this.UserName.Split('|').Last();

            Client aadClient = new Client(this.TokenAAD);
            // The returned "id" value is discarded. The call's only effect here is that a failure
            // inside GetUserAttribute aborts the action before the output is built.
            await aadClient.GetUserAttribute(upn, "id");

            return new FindUserInAzureActiveDirectoryOutput
            {
                Succeded = true,
                UserPrincipalName = upn
            };
        }
    }
}

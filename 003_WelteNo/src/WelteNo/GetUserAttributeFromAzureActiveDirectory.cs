/*
 * Reads one named attribute of an Azure Active Directory user and returns its value. The
 * constructor sets instance defaults: an empty value and not found. ActionBody restores the stored
 * token, validates and normalizes the account name, then asks the Client for the attribute. The
 * output is built only after GetUserAttribute returns, with OutputUserFound set to true; an
 * exception from any step propagates instead.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using WelteNo.Common.AzureActiveDirectory;

namespace WelteNo
{
    public class GetUserAttributeFromAzureActiveDirectoryInput : WFActionInput
    {
        public string UserAccountName { get; set; }
        public string AttributeName { get; set; }
    }

    public class GetUserAttributeFromAzureActiveDirectoryOutput : WFActionOutput
    {
        public string OutputAttributeValue { get; set; }
        public Boolean OutputUserFound { get; set; }
    }

    [WFAction(ID = "{6F6746A5-08CD-423F-9845-31F8F70EFFF9}")]
    public class GetUserAttributeFromAzureActiveDirectory : DirectActionWF<GetUserAttributeFromAzureActiveDirectoryInput, GetUserAttributeFromAzureActiveDirectoryOutput>
    {
        public string UserAccountName { get; set; }
        public string AttributeName { get; set; }
        public string OutputAttributeValue { get; set; }
        public Boolean OutputUserFound { get; set; }

        [WFStoreProperty]
        public string TokenAAD { get; set; }

        public GetUserAttributeFromAzureActiveDirectory(GetUserAttributeFromAzureActiveDirectoryInput input) : base(input)
        {
            this.UserAccountName = input.UserAccountName;
            this.AttributeName = input.AttributeName;
            // These defaults live on the action instance. The returned output copies
            // OutputAttributeValue from here but sets OutputUserFound directly.
            this.OutputUserFound = false;
            this.OutputAttributeValue = string.Empty;
        }

        private void ValidateArguments()
        {
            if (string.IsNullOrWhiteSpace(this.TokenAAD))
            {
                throw new HweException("For using this action you need specify token for Azure Active Directory");
            }

            if (string.IsNullOrWhiteSpace(this.UserAccountName))
            {
                throw new ParameterEmptyException("UserAccountName");
            }
            if (string.IsNullOrWhiteSpace(this.AttributeName))
            {
                throw new ParameterEmptyException("AttributeName");
            }
            if (!this.UserAccountName.Contains("@"))
            {
                throw new HweException("User principal name has wrong format (upn@domain.com)");
            }
            if (this.UserAccountName.Contains('|'))
            {
                this.UserAccountName = this.UserAccountName.Split('|').Last();
                this.WriteToLog("User Principal Name was resolved to " + this.UserAccountName);
            }
        }

        protected override async Task<GetUserAttributeFromAzureActiveDirectoryOutput> ActionBody()
        {
            this.RestoreStoreProperties();
            this.ValidateArguments();

            Client aadClient = new Client(this.TokenAAD);
            // AttributeName is passed unchanged, so it must be a name GetUserAttribute accepts;
            // the group-membership action uses the same call with "id".
            this.OutputAttributeValue = await aadClient.GetUserAttribute(this.UserAccountName, this.AttributeName);

            this.WriteToLog("User's attribute was read successfully.");
            return new GetUserAttributeFromAzureActiveDirectoryOutput
            {
                Succeded = true,
                OutputAttributeValue = this.OutputAttributeValue,
                OutputUserFound = true
            };
        }
    }
}

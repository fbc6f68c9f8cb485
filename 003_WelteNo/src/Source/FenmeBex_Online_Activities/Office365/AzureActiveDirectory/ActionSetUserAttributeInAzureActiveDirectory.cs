/*
 * Sets a single attribute of an Azure Active Directory user as a workflow action. The constructor
 * copies the account name, attribute name and value. ActionBody restores stored properties for
 * TokenAAD, validates the names and strips any '|' prefix from the account name. It then asks a
 * Client built from the token to write the value.
 */
using System;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Linq;
using FenmeBex.Activities.Common;
using WelteNo.Common.AzureActiveDirectory;

namespace WelteNo
{
    [DisplayName("Set the user's attribute in Azure Directory")]
    [Description("")]
    public class SetUserAttributeInAzureActiveDirectoryInput : WFActionInput
    {
        [DisplayName("User account name")]
        [Description("The user principal name (ex. user@domain.onmicrosoft.com).")]
        [Category("User settings")]
        public String UserAccountName { get; set; }

        [DisplayName("Attribute name")]
        [Description("Attribute name which you are going to update.")]
        [Category("Attribute settings")]
        public String AttributeName { get; set; }

        [DisplayName("Attribute value")]
        [Description("New attribute value.")]
        [Category("Attribute settings")]
        public String AttributeValue { get; set; }
    }

    public class SetUserAttributeInAzureActiveDirectoryOutput : WFActionOutput
    {
        
    }

    [WFActionAttribute(ID = "{83543B8B-65B4-4D5F-BCDE-D50863CDAEB2}")]
    public class SetUserAttributeInAzureActiveDirectory : DirectActionWF<SetUserAttributeInAzureActiveDirectoryInput, SetUserAttributeInAzureActiveDirectoryOutput>
    {
        public String UserAccountName { get; set; }
        public String AttributeName { get; set; }
        /// <summary>
        /// Never validated, so null, empty or whitespace values pass through to the client
        /// unchanged.
        /// </summary>
        public String AttributeValue { get; set; }

        [WFStoreProperty]
        public string TokenAAD { get; set;  }

        public SetUserAttributeInAzureActiveDirectory(SetUserAttributeInAzureActiveDirectoryInput input) : base(input)
        {
            UserAccountName = input.UserAccountName;
            AttributeName = input.AttributeName;
            AttributeValue = input.AttributeValue;
        }

        /// <summary>
        /// Token, account name and attribute name must be non-blank, and the account name must
        /// contain '@'. They are checked in that order, and the first failure throws.
        /// </summary>
        private void ValidateArguments()
        {
            if (String.IsNullOrWhiteSpace(TokenAAD))
                throw new HweException("For using this action you need specify token for Azure Active Directory");
            if (string.IsNullOrWhiteSpace(UserAccountName))
                throw new ParameterEmptyException("UserAccountName");

            if (String.IsNullOrWhiteSpace(AttributeName))
                throw new ParameterEmptyException("AttributeName");

            if (!UserAccountName.Contains("@"))
                throw new HweException("User principal name has wrong format (upn@domain.com)");

            if (UserAccountName.Contains('|'))
            {
                UserAccountName = UserAccountName.Split('|').Last();
                WriteToLog("User Principal Name was resolved to " + UserAccountName);
            }
        }

        protected override async Task<SetUserAttributeInAzureActiveDirectoryOutput> ActionBody()
        {
            // Must run before ValidateArguments, because that method's first check reads TokenAAD.
            RestoreStoreProperties();
            ValidateArguments();
            
            var client = new Client(TokenAAD);
            // Receives the normalised account name and the attribute value exactly as copied from
            // the input.
            await client.SetUserAttribute(UserAccountName, AttributeName, AttributeValue);
            // Logs only the attribute name, not the value.
            WriteToLog("User's attribute '{0}' has been updated.", AttributeName);

            return new SetUserAttributeInAzureActiveDirectoryOutput
            {
                Succeded = true
            };
        }
    }
}

/*
 * Reads a multi-value attribute of an Azure Active Directory user as a workflow action. The
 * constructor copies the account and attribute names and sets output defaults. ActionBody restores
 * stored properties to get TokenAAD, then validates and normalises the account name. It asks a
 * Client built from the token for the attribute and returns the resulting dictionary with
 * OutputUserFound set to true.
 */
using System;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;
using FenmeBex.Activities.Common;
using WelteNo.Common.AzureActiveDirectory;

namespace WelteNo
{
    [DisplayName("Get the user's multi value attribute from Azure Directory")]
    [Description("")]
    public class GetUserMVAttributeFromAzureActiveDirectoryInput : WFActionInput
    {
        [DisplayName("User account name")]
        [Description("The user principal name (ex. user@domain.onmicrosoft.com).")]
        [Category("User settings")]
        public String UserAccountName { get; set; }

        [DisplayName("Attribute name")]
        [Description("Attribute name which you are going to update.")]
        [Category("Attribute settings")]
        public String AttributeName { get; set; }
    }

    public class GetUserMVAttributeFromAzureActiveDirectoryOutput : WFActionOutput
    {
        [DisplayName("Attribute value")]
        [Description("The attribute value.")]
        [Category("Attribute settings")]
        public Dictionary<String, Object> OutputAttributeValue { get; set; }

        [DisplayName("Output user found")]
        [Description("True, if the user has been found; false if the user does not exist.")]
        public Boolean OutputUserFound { get; set; }
    }

    [WFActionAttribute(ID = "{39C17930-819C-4A37-A3EB-4D7DB578F03C}")]
    public class GetUserMVAttributeFromAzureActiveDirectory : DirectActionWF<GetUserMVAttributeFromAzureActiveDirectoryInput, GetUserMVAttributeFromAzureActiveDirectoryOutput>
    {
        public String UserAccountName { get; set; }
        public String AttributeName { get; set; }
        public Dictionary<String, Object> OutputAttributeValue { get; set; }
        public Boolean OutputUserFound { get; set; }

        [WFStoreProperty]
        public string TokenAAD { get; set; }

        public GetUserMVAttributeFromAzureActiveDirectory(GetUserMVAttributeFromAzureActiveDirectoryInput input) : base(input)
        {
            UserAccountName = input.UserAccountName;
            AttributeName = input.AttributeName;

            // These are defaults set before ActionBody runs; ActionBody replaces
            // OutputAttributeValue wholesale with the client result.
            OutputUserFound = false;
            OutputAttributeValue = new Dictionary<string, object>();
        }

        /// <summary>
        /// Checks run in this order: token, account name, attribute name, then '@' presence, and
        /// the first one that fails decides the exception. The '@' test sees the whole string
        /// before any '|' split.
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

        protected override async Task<GetUserMVAttributeFromAzureActiveDirectoryOutput> ActionBody()
        {
            RestoreStoreProperties();
            ValidateArguments();

            var client = new Client(TokenAAD);
            OutputAttributeValue = await client.GetUserMVAttribute(UserAccountName, AttributeName);

            // The logged number is the count of entries in the dictionary the client returned.
            WriteToLog("{0} attribute values were read.", OutputAttributeValue.Count);

            // OutputUserFound is true whenever this return is reached; the constructor's false
            // default never reaches the output from this method.
            return new GetUserMVAttributeFromAzureActiveDirectoryOutput
            {
                Succeded = true,
                OutputAttributeValue = OutputAttributeValue,
                OutputUserFound = true
            };
        }
    }
}

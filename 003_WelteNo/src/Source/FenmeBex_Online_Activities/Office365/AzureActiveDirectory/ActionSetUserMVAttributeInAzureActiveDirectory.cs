/*
 * Writes a multi-value attribute of an Azure Active Directory user as a workflow action. The
 * constructor keeps the raw dynamic input value in AttributeValueTmp. ValidateArguments turns it
 * into a list of strings, checks the names and strips any '|' prefix. ActionBody restores stored
 * properties for TokenAAD first, then calls the Client with the list.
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
    [DisplayName("Set the user's multi value attribute in Azure Directory")]
    [Description("")]
    public class SetUserMVAttributeInAzureActiveDirectoryInput : WFActionInput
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
        public dynamic AttributeValue { get; set; }
    }

    public class SetUserMVAttributeInAzureActiveDirectoryOutput : WFActionOutput
    {
        
    }

    [WFActionAttribute(ID = "{B29939BF-B906-4D5A-BCF8-DD6176CDE8B2}")]
    public class SetUserMVAttributeInAzureActiveDirectory : DirectActionWF<SetUserMVAttributeInAzureActiveDirectoryInput, SetUserMVAttributeInAzureActiveDirectoryOutput>
    {
        public String UserAccountName { get; set; }

        public String AttributeName { get; set; }

        /// <summary>
        /// Holds the raw input as received; AttributeValue is built from it only inside
        /// ValidateArguments.
        /// </summary>
        public dynamic AttributeValueTmp { get; set; }

        /// <summary>
        /// Stays null until ValidateArguments succeeds in parsing AttributeValueTmp.
        /// </summary>
        public IList<string> AttributeValue { get; set; }

        [WFStoreProperty]
        public string TokenAAD { get; set;  }

        public SetUserMVAttributeInAzureActiveDirectory(SetUserMVAttributeInAzureActiveDirectoryInput input) : base(input)
        {
            UserAccountName = input.UserAccountName;
            AttributeName = input.AttributeName;
            AttributeValueTmp = input.AttributeValue;
        }

        /// <summary>
        /// The order decides which error appears: the token check, then parsing the value, then the
        /// name checks. So a badly formed value is reported before an empty account name.
        /// </summary>
        private void ValidateArguments()
        {
            if (String.IsNullOrWhiteSpace(TokenAAD))
                throw new HweException("For using this action you need specify token for Azure Active Directory");

            // Parsing MV-attribute
            try
            {
                Dictionary<string, object> temp = new Dictionary<string, object>();

                // The empty dictionary created above is replaced through the out parameter.
                if (TryGetDictionary(AttributeValueTmp, out temp))
                {
                    // Keeps only the values and turns nulls into empty strings, so entries {"0":
                    // "a", "1": null} give ["a", ""]. Keys are dropped, and the order follows the
                    // dictionary's enumeration.
                    AttributeValue = temp.Select(value => (value.Value ?? "").ToString()).ToList();
                }
                else
                {
                    throw new Exception("The attribute value has incorrect format.");
                }
            }
            catch (Exception ex)
            {
                // Also catches the exception thrown just above, so an unparseable value yields
                // "Can't parse property values. The attribute value has incorrect format."
                throw new Exception("Can't parse property values. " + ex.Message);
            }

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

        protected override async Task<SetUserMVAttributeInAzureActiveDirectoryOutput> ActionBody()
        {
            RestoreStoreProperties();
            ValidateArguments();

            var client = new Client(TokenAAD);
            // AttributeValue here is the list of strings built in ValidateArguments, not the raw
            // input.
            await client.SetUserMVAttribute(UserAccountName, AttributeName, AttributeValue);
            WriteToLog("User's attribute '{0}' has been updated.", AttributeName);

            return new SetUserMVAttributeInAzureActiveDirectoryOutput
            {
                Succeded = true
            };
        }
    }
}

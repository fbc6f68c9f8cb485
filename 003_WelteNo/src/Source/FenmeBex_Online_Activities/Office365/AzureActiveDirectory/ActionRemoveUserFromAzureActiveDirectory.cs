/*
 * Deletes a user from Azure Active Directory as a workflow action. ActionBody restores stored
 * properties for TokenAAD, validates the principal name and strips any '|' prefix. It trims the
 * name, then asks a Client built from the token to remove the user.
 */
using System;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Linq;
using FenmeBex.Activities.Common;
using WelteNo.Common.AzureActiveDirectory;

namespace WelteNo
{
    [DisplayName("Remove user from Azure Active Directory")]
    [Description("")]
    public class RemoveUserFromAzureActiveDirectoryInput : WFActionInput
    {
        [DisplayName("User principal name")]
        [Description("The user principal name (ex. user@domain.onmicrosoft.com).")]
        [Category("User settings")]
        public String UserPrincipalName { get; set; }
    }

    public class RemoveUserFromAzureActiveDirectoryOutput : WFActionOutput
    {
        
    }

    [WFActionAttribute(ID = "{676B3608-DEBB-4237-86B9-3622EABF8D3B}")]
    public class RemoveUserFromAzureActiveDirectory : DirectActionWF<RemoveUserFromAzureActiveDirectoryInput, RemoveUserFromAzureActiveDirectoryOutput>
    {
        public String UserPrincipalName { get; set; }

        [WFStoreProperty]
        public string TokenAAD { get; set;  }

        public RemoveUserFromAzureActiveDirectory(RemoveUserFromAzureActiveDirectoryInput input) : base(input)
        {
            UserPrincipalName = input.UserPrincipalName;
        }

        /// <summary>
        /// Throws on a missing token, an empty name, or a name without '@', in that order. These
        /// checks run on the untrimmed, unsplit value.
        /// </summary>
        private void ValidateArguments()
        {
            if (String.IsNullOrWhiteSpace(TokenAAD))
                throw new HweException("For using this action you need specify token for Azure Active Directory");

            if (string.IsNullOrWhiteSpace(UserPrincipalName))
                throw new ParameterEmptyException("UserPrincipalName");

            if (!UserPrincipalName.Contains("@"))
                throw new HweException("User principal name has wrong format (upn@domain.com)");

            if (UserPrincipalName.Contains('|'))
            {
                UserPrincipalName = UserPrincipalName.Split('|').Last();
                WriteToLog("User Principal Name was resolved to " + UserPrincipalName);
            }
        }

        protected override async Task<RemoveUserFromAzureActiveDirectoryOutput> ActionBody()
        {
            RestoreStoreProperties();

            ValidateArguments();

            UserPrincipalName = UserPrincipalName.Trim();

            var aadClient = new Client(TokenAAD);

            await aadClient.RemoveUser(UserPrincipalName);

            // Logs the trimmed name, the same one that was sent to the client.
            WriteToLog("User " + UserPrincipalName + " was deleted from the Azure Active Directory.");

            return new RemoveUserFromAzureActiveDirectoryOutput
            {
                Succeded = true
            };
        }
    }
}

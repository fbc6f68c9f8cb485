/*
 * Looks up a user's manager in Azure Active Directory as a workflow action. The constructor copies
 * the user principal name. ActionBody restores stored properties to get TokenAAD, validates and
 * normalises the name, then asks a Client built from the token for the manager. It returns the
 * manager's principal name.
 */
using System;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Linq;
using FenmeBex.Activities.Common;
using WelteNo.Common.AzureActiveDirectory;

namespace WelteNo
{
    [DisplayName("Get the user's manager from Azure Directory")]
    [Description("")]
    public class GetUserManagerFromAzureActiveDirectoryInput : WFActionInput
    {
        [DisplayName("User principal name")]
        [Description("The user principal name (ex. user@domain.onmicrosoft.com).")]
        [Category("User settings")]
        public String UserPrincipalName { get; set; }
    }

    public class GetUserManagerFromAzureActiveDirectoryOutput : WFActionOutput
    {
        [DisplayName("Manager principal name")]
        [Description("The manager  principal name (ex. user@domain.onmicrosoft.com).")]
        [Category("User settings")]
        public string ManagerPrincipalName { get; set; }
    }

    [WFActionAttribute(ID = "{86057A55-482B-44B3-845C-5BC3330FB108}")]
    public class GetUserManagerFromAzureActiveDirectory : DirectActionWF<GetUserManagerFromAzureActiveDirectoryInput, GetUserManagerFromAzureActiveDirectoryOutput>
    {
        public String UserPrincipalName { get; set; }

        [WFStoreProperty]
        public string TokenAAD { get; set;  }

        public GetUserManagerFromAzureActiveDirectory(GetUserManagerFromAzureActiveDirectoryInput input) : base(input)
        {
            UserPrincipalName = input.UserPrincipalName;
        }

        /// <summary>
        /// Throws on the first failed check: missing token, then an empty name, then a name without
        /// '@'. Only after these is a '|' prefix stripped.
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

        protected override async Task<GetUserManagerFromAzureActiveDirectoryOutput> ActionBody()
        {
            // Must run before ValidateArguments, because that method's first check reads TokenAAD.
            RestoreStoreProperties();
            ValidateArguments();
            var client = new Client(TokenAAD);
            // The returned value goes straight into ManagerPrincipalName with no further checks.
            var managerUpn = await client.GetUserManager(UserPrincipalName);
            WriteToLog("User's manager was read successfully.");
            return new GetUserManagerFromAzureActiveDirectoryOutput {
                Succeded = true,
                ManagerPrincipalName = managerUpn
            };
        }
    }
}

/*
 * Sets a user's manager in Azure Active Directory as a workflow action. The constructor copies the
 * user's and the manager's principal names. ActionBody restores stored properties for TokenAAD,
 * validates both names and strips any '|' prefix from the user's name. It then asks a Client built
 * from the token to set the manager.
 */
using System;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Linq;
using FenmeBex.Activities.Common;
using WelteNo.Common.AzureActiveDirectory;

namespace WelteNo
{
    [DisplayName("Set the user's manager from Azure Directory")]
    [Description("")]
    public class SetUserManagerInAzureActiveDirectoryInput : WFActionInput
    {
        [DisplayName("User principal name")]
        [Description("The user principal name (ex. user@domain.onmicrosoft.com).")]
        [Category("User settings")]
        public String UserPrincipalName { get; set; }

        [DisplayName("Manager principal name")]
        [Description("The manager  principal name (ex. user@domain.onmicrosoft.com).")]
        [Category("User settings")]
        public String ManagerPrincipalName { get; set; }
    }

    public class SetUserManagerInAzureActiveDirectoryOutput : WFActionOutput
    {
        
    }

    [WFActionAttribute(ID = "{5B01C902-694A-4250-A807-24CD5654E08D}")]
    public class SetUserManagerInAzureActiveDirectory : DirectActionWF<SetUserManagerInAzureActiveDirectoryInput, SetUserManagerInAzureActiveDirectoryOutput>
    {
        public String UserPrincipalName { get; set; }
        /// <summary>
        /// Only checked for blankness; it gets no '@' test and no '|' split, so it reaches the
        /// client as entered.
        /// </summary>
        public String ManagerPrincipalName { get; set; }

        [WFStoreProperty]
        public string TokenAAD { get; set;  }

        public SetUserManagerInAzureActiveDirectory(SetUserManagerInAzureActiveDirectoryInput input) : base(input)
        {
            UserPrincipalName = input.UserPrincipalName;
            ManagerPrincipalName = input.ManagerPrincipalName;
        }

        /// <summary>
        /// Checks run in this order: token, user name, manager name, then '@' in the user name. The
        /// first failure throws.
        /// </summary>
        private void ValidateArguments()
        {
            if (String.IsNullOrWhiteSpace(TokenAAD))
                throw new HweException("For using this action you need specify token for Azure Active Directory");

            if (string.IsNullOrWhiteSpace(UserPrincipalName))
                throw new ParameterEmptyException("UserPrincipalName");

            if (string.IsNullOrWhiteSpace(ManagerPrincipalName))
                throw new ParameterEmptyException("ManagerPrincipalName");

            if (!UserPrincipalName.Contains("@"))
                throw new HweException("User principal name has wrong format (upn@domain.com)");

            if (UserPrincipalName.Contains('|'))
            {
                UserPrincipalName = UserPrincipalName.Split('|').Last();
                WriteToLog("User Principal Name was resolved to " + UserPrincipalName);
            }
        }

        protected override async Task<SetUserManagerInAzureActiveDirectoryOutput> ActionBody()
        {
            // Must run before ValidateArguments, because that method's first check reads TokenAAD.
            RestoreStoreProperties();
            ValidateArguments();

            var client = new Client(TokenAAD);
            // The user name passed here is the normalised one, while the manager name is the raw
            // input.
            await client.SetUserManager(UserPrincipalName, ManagerPrincipalName);
            WriteToLog("User's manager was set successfully.");

            return new SetUserManagerInAzureActiveDirectoryOutput
            {
                Succeded = true
            };
        }
    }
}

/*
 * Creates a user account in Azure Active Directory from workflow input, using a token restored
 * from stored properties. ActionBody restores the properties, then validates, which also
 * normalizes the UPN. It then derives a missing mail nickname and passes everything to
 * Client.CreateUser. The order matters: the nickname is taken from the UPN only after any '|'
 * prefix has been stripped.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using WelteNo.Common.AzureActiveDirectory;

namespace WelteNo
{
    public class CreateUserInAzureActiveDirectoryInput : WFActionInput
    {
        public string UserPrincipalName { get; set; }
        public string UserDisplayName { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Compared with ChangePasswordNextSignIn.Force in ActionBody; any other value becomes
        /// false for CreateUser.
        /// </summary>
        public ChangePasswordNextSignIn ForceChangePasswordNextSignIn { get; set; }
        public Boolean AccountEnabled { get; set; }
        /// <summary>
        /// Passed through to CreateUser without any check here, so it may be null or empty.
        /// </summary>
        public string OnPremisesImmutableId { get; set; }
        public string MailNickname { get; set; }
    }

    public class CreateUserInAzureActiveDirectoryOutput : WFActionOutput
    {
    }

    [WFAction(ID = "{B266225C-778A-42BB-9E2B-771D99BA37D1}")]
    public class CreateUserInAzureActiveDirectory : DirectActionWF<CreateUserInAzureActiveDirectoryInput, CreateUserInAzureActiveDirectoryOutput>
    {
        public string UserPrincipalName { get; set; }
        public string UserDisplayName { get; set; }
        public string Password { get; set; }
        public ChangePasswordNextSignIn ForceChangePasswordNextSignIn { get; set; }
        public Boolean AccountEnabled { get; set; }
        public string OnPremisesImmutableId { get; set; }
        public string MailNickname { get; set; }

        [WFStoreProperty]
        public string TokenAAD { get; set; }

        public CreateUserInAzureActiveDirectory(CreateUserInAzureActiveDirectoryInput input) : base(input)
        {
            this.UserPrincipalName = input.UserPrincipalName;
            this.UserDisplayName = input.UserDisplayName;
            this.Password = input.Password;
            this.ForceChangePasswordNextSignIn = input.ForceChangePasswordNextSignIn;
            this.AccountEnabled = input.AccountEnabled;
            this.OnPremisesImmutableId = input.OnPremisesImmutableId;
            this.MailNickname = input.MailNickname;
        }

        private void ValidateArguments()
        {
            if (string.IsNullOrWhiteSpace(this.TokenAAD))
            {
                throw new HweException("For using this action you need specify token for Azure Active Directory");
            }

            if (string.IsNullOrWhiteSpace(this.UserPrincipalName))
            {
                throw new ParameterEmptyException("UserPrincipalName");
            }
            if (string.IsNullOrWhiteSpace(this.UserDisplayName))
            {
                throw new ParameterEmptyException("UserDisplayName");
            }
            if (string.IsNullOrWhiteSpace(this.Password))
            {
                throw new ParameterEmptyException("Password");
            }
            if (!this.UserPrincipalName.Contains("@"))
            {
                throw new HweException("User principal name has wrong format (upn@domain.com)");
            }
            if (this.UserPrincipalName.Contains('|'))
            {
                // Validation changes UserPrincipalName itself, so the nickname step, CreateUser
                // and the log line all see the stripped value.
                this.UserPrincipalName = this.UserPrincipalName.Split('|').Last();
                this.WriteToLog("User Principal Name was resolved to " + this.UserPrincipalName);
            }
        }

        protected override async Task<CreateUserInAzureActiveDirectoryOutput> ActionBody()
        {
            this.RestoreStoreProperties();
            this.ValidateArguments();

            if (string.IsNullOrWhiteSpace(this.MailNickname))
            {
                this.MailNickname = this.UserPrincipalName.Split('@').First();
            }

            Client aadClient = new Client(this.TokenAAD);
            // Only a Force value sets the force-change flag; AccountEnabled and
            // OnPremisesImmutableId go through as supplied.
            await aadClient.CreateUser(UserPrincipalName, UserDisplayName, Password, this.ForceChangePasswordNextSignIn == ChangePasswordNextSignIn.Force, this.AccountEnabled, MailNickname, this.OnPremisesImmutableId);

            this.WriteToLog("User " + this.UserPrincipalName + " was created successfully.");
            return new CreateUserInAzureActiveDirectoryOutput
            {
                Succeded = true
            };
        }
    }
}

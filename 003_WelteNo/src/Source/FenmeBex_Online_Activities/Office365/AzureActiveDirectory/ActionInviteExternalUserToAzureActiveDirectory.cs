/*
 * Invites an external user to Azure Active Directory as a workflow action. The constructor copies
 * the display name, email address and redirect URL from the input and turns the integer
 * sendInvitation flag into a boolean. ActionBody restores stored properties for TokenAAD,
 * validates the fields and fills in a default redirect URL. It then calls the Client's invite
 * method and returns that method's text as Output.
 */
using FenmeBex.Activities.Common;
using WelteNo.Common.AzureActiveDirectory;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace WelteNo
{
    [DisplayName("Invite a external user to AAD")]
    [Description("")]
    public class InviteExternalUserToAzureActiveDirectoryInput : WFActionInput
    {
        [DisplayName("Invited User DisplayName")]
        [Description("The displayName of the user.")]
        [Category("Users")]
        public String invitedUserDisplayName { get; set; }

        [DisplayName("Invited User Email Address")]
        [Description("The user's primary email address.")]
        [Category("Users")]
        public String invitedUserEmailAddress { get; set; }

        [DisplayName("Invite Redirect Url")]
        [Description("The URL that the user will be redirected to after redemption.")]
        [Category("Users")]
        public String inviteRedirectUrl { get; set; }

        /// <summary>
        /// The action reads this as a flag: only the value 1 means send, so 0, 2 or -1 all mean do
        /// not send.
        /// </summary>
        [DisplayName("Send invitation")]
        [Description("Indicates whether a email should be sent to the user (optional, default is false).")]
        [Category("Users")]
        public int sendInvitation { get; set; }
    }

    public class InviteExternalUserToAzureActiveDirectoryOutput: WFActionOutput
    {
        [DisplayName("Output")]
        [Description("The output.")]
        [Category("Output")]
        public string Output { get; set; }
    }

    [WFActionAttribute(ID = "{C74EE97C-C131-44C9-BC2B-5FF69948FD05}")]
    public class InviteExternalUserToAzureActiveDirectory : DirectActionWF<InviteExternalUserToAzureActiveDirectoryInput, InviteExternalUserToAzureActiveDirectoryOutput>
    {
        public String invitedUserDisplayName { get; set; }

        public String invitedUserEmailAddress { get; set; }

        public String inviteRedirectUrl { get; set; }

        public bool isSendInvitation { get; set; }

        [WFStoreProperty]
        public string TokenAAD { get; set;  }

        public InviteExternalUserToAzureActiveDirectory(InviteExternalUserToAzureActiveDirectoryInput input) : base(input)
        {
            invitedUserDisplayName = input.invitedUserDisplayName;
            invitedUserEmailAddress = input.invitedUserEmailAddress;
            inviteRedirectUrl = input.inviteRedirectUrl;
            isSendInvitation = input.sendInvitation == 1;
        }

        /// <summary>
        /// Token, display name and email address are required, checked in that order. An empty
        /// redirect URL is not an error but is replaced, and the '@' test on the email runs last.
        /// </summary>
        private void ValidateArguments()
        {
            if (string.IsNullOrWhiteSpace(TokenAAD))
            {
                throw new HweException("To use this action, you need to specify token for Azure Active Directory");
            }
            if (string.IsNullOrWhiteSpace(this.invitedUserDisplayName))
            {
                throw new ParameterEmptyException("invitedUserDisplayName");
            }
            if (string.IsNullOrWhiteSpace(this.invitedUserEmailAddress))
            {
                throw new ParameterEmptyException("invitedUserEmailAddress");
            }
            // Whitespace-only also counts as empty here, so "  " is replaced with the default URL
            // as well.
            if (string.IsNullOrWhiteSpace(this.inviteRedirectUrl))
            {
                this.inviteRedirectUrl = "https://account.activedirectory.windowsazure.com/";
            }
            // Only the presence of '@' is tested, so "a@" passes, and this action strips no '|'
            // prefix from the address.
            if (!this.invitedUserEmailAddress.Contains("@"))
            {
                throw new HweException("User email address name has wrong format (should be: upn@domain.com)");
            }
        }

        protected override async Task<InviteExternalUserToAzureActiveDirectoryOutput> ActionBody()
        {
            // Must come first, because ValidateArguments starts by checking TokenAAD.
            RestoreStoreProperties();

            this.ValidateArguments();
            var aadClient = new Client(this.TokenAAD);

            // The redirect URL passed here is the validated one, which may be the default set in
            // ValidateArguments.
            var getOutput = await aadClient.InviteExternalUser(
                this.invitedUserDisplayName,
                this.invitedUserEmailAddress, 
                this.inviteRedirectUrl,
                this.isSendInvitation);

            WriteToLog("External user " + invitedUserEmailAddress + " was invited successfully.");

            // Output carries whatever string the client returned, unchanged.
            return new InviteExternalUserToAzureActiveDirectoryOutput
            {
                Succeded = true,
                Output = getOutput
            };
        }
    }
}

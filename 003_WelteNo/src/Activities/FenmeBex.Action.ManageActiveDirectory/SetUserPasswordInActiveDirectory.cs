/*
 * Workflow action that sets a user's Active Directory password. The constructor copies the logon
 * name and the new password from its input. ActionBody checks that the machine is in a domain and
 * that both values are non-blank, builds the LDAP path from the stored ADOptions, and awaits
 * ADUtils.SetUserPassword with the stored LoginPassAD. Succeded is set only after that awaited
 * call completes, so a failure propagates as an exception rather than as a false result.
 */
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using WelteNo.Common;
using WelteNo.Common.ActiveDirectory;

namespace WelteNo
{
    public class SetUserPasswordInActiveDirectoryInput : WFActionInput
    {
        public string UserLogonName { get; set; }
        public string UserPassword { get; set; }

    }

    public class SetUserPasswordInActiveDirectoryOutput : WFActionOutput
    {
        public SetUserPasswordInActiveDirectoryOutput()
            : base()
        {
        }
    }

    [WFAction(ID = "{A0C77FEA-4A00-4A7C-B861-44D03B72B801}")]
    public class SetUserPasswordInActiveDirectory : DirectActionWF<SetUserPasswordInActiveDirectoryInput, SetUserPasswordInActiveDirectoryOutput>
    {
        public string UserLogonName { get; set; }
        public string UserPassword { get; set; }

        /// <summary>
        /// Passed to the ADUtils constructor for the directory call; it is separate from
        /// UserPassword, which is the value being written.
        /// </summary>
        [WFStoreProperty]
        public string LoginPassAD { get; set; }

        [WFStoreProperty]
        public ADOptions ADOptions { get; set; }

        public SetUserPasswordInActiveDirectory(SetUserPasswordInActiveDirectoryInput input) : base(input)
        {
            this.UserLogonName = input.UserLogonName;
            this.UserPassword = input.UserPassword;
        }

        protected void ValidateArguments()
        {
            if (!ADUtils.IsLocalMachineInDomain())
            {
                throw new HweException("The local machine is not on the domain.");
            }

            if (string.IsNullOrWhiteSpace(UserLogonName))
            {
                throw new ParameterEmptyException(nameof(UserLogonName));
            }

            // A whitespace-only password is rejected here with ParameterEmptyException before any
            // directory call is made.
            if (string.IsNullOrWhiteSpace(UserPassword))
            {
                throw new ParameterEmptyException(nameof(UserPassword));
            }
        }

        protected override async Task<SetUserPasswordInActiveDirectoryOutput> ActionBody()
        {
            ValidateArguments();

            var ldapPath = CommonUtils.GetLdapPath(ADOptions.Forest, ADOptions.ForestName);

            await new ADUtils(LoginPassAD).SetUserPassword(ldapPath, UserLogonName, UserPassword);

            var output = new SetUserPasswordInActiveDirectoryOutput();
            output.Succeded = true;
            return output;
        }
    }
}

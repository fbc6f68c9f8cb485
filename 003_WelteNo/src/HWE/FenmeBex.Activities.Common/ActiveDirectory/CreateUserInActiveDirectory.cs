/*
 * Workflow action that creates a user in an Active Directory container and optionally sets its
 * password. ActionBody validates the inputs and resolves Container on a session built from the
 * stored LoginPassAD and ADOptions. It adds a user named by the full name and commits the naming
 * attributes. Only after that does it set the password and account flags, with a second commit.
 * The password step needs the first commit because it works on an object already stored in the
 * directory.
 */
using FenmeBex.Activities.Common;
using WelteNo.Common.ActiveDirectory;
using System.DirectoryServices;
using System.Threading.Tasks;

namespace WelteNo
{
    public class CreateUserInActiveDirectoryInput : WFActionInput
    {
        public string Container { get; set; }
        public string LogonName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Password { get; set; }
        public string UserPrincipalName { get; set; }
    }

    public class CreateUserInActiveDirectoryOutput : WFActionOutput
    {
    }
    
    [WFAction(ID = "{81DFC920-9886-475A-800D-268AFEFF499E}")]
    public class CreateUserInActiveDirectory : DirectActionWF<CreateUserInActiveDirectoryInput, CreateUserInActiveDirectoryOutput>
    {
        /// <summary>
        /// The setters are protected, so only the constructor or derived classes assign these
        /// values.
        /// </summary>
        public string Container { get; protected set; }

        public string LogonName { get; protected set; }

        public string FirstName { get; protected set; }

        public string LastName { get; protected set; }

        public string Password { get; protected set; }

        public string UserPrincipalName { get; protected set; }

        #region WorkFlow Stored properties

        [WFStoreProperty]
        public string LoginPassAD { get; set; }

        [WFStoreProperty]
        public ADOptions ADOptions { get; set; }

        #endregion

        public CreateUserInActiveDirectory(CreateUserInActiveDirectoryInput input)
            : base(input)
        {
            Container = input.Container;
            LogonName = input.LogonName;
            FirstName = input.FirstName;
            LastName = input.LastName;
            Password = input.Password;
            UserPrincipalName = input.UserPrincipalName;
        }

        protected void ValidateArguments()
        {
            // Password and UserPrincipalName are optional and aren't checked here.
            if (!ADUtils.IsLocalMachineInDomain())
            {
                throw new HweException("The local machine is not on the domain.");
            }

            if (string.IsNullOrWhiteSpace(Container))
            {
                throw new ParameterEmptyException("Container");
            }

            if (string.IsNullOrWhiteSpace(FirstName))
            {
                throw new ParameterEmptyException("FirstName");
            }

            if (string.IsNullOrWhiteSpace(LastName))
            {
                throw new ParameterEmptyException("LastName");
            }

            if (string.IsNullOrWhiteSpace(LogonName))
            {
                throw new ParameterEmptyException("LogonName");
            }
        }

        protected override async Task<CreateUserInActiveDirectoryOutput> ActionBody()
        {
            ValidateArguments();
            // The CN comes from the full name, not from LogonName: "Ann" and "Lee" give CN=Ann Lee
            // and the display name "Ann Lee".
            string fullName = FirstName + " " + LastName;
            using (var activeDirectory = new ActiveDirectory(LoginPassAD, ADOptions))
            using (var container = activeDirectory.GetEntryByCnDn(Container))
            using (var user = container.Children.Add("CN=" + fullName.EscapeLdapPath(), AdObjectClass.User))
            {
                user.Properties["sAMAccountName"].Value = LogonName;
                user.Properties["givenName"].Value = FirstName;
                user.Properties["sn"].Value = LastName;
                user.Properties["displayName"].Value = fullName;
                // A blank UserPrincipalName leaves the attribute unset.
                if (!string.IsNullOrWhiteSpace(UserPrincipalName))
                {
                    user.Properties["userPrincipalName"].Value = UserPrincipalName;
                }

                user.CommitChanges();
                // An empty Password skips this block and leaves the account with the flags the
                // directory gave it on creation.
                if (!string.IsNullOrEmpty(Password))
                {
                    // a new account is disabled until it has a password: a normal, enabled account
                    user.Invoke("SetPassword", new object[] { Password });
                    // This replaces the whole userAccountControl value rather than changing single
                    // bits.
                    user.Properties["userAccountControl"].Value = 0x200;
                    user.CommitChanges();
                }
            }

            WriteToLog(string.Format("User \"{0}\" has been created in \"{1}\".", LogonName, Container));
            return new CreateUserInActiveDirectoryOutput { Succeded = true };
        }
    }
}

using FenmeBex.Activities.Common;
using WelteNo.Common.ActiveDirectory;
using System.DirectoryServices;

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
    }
}

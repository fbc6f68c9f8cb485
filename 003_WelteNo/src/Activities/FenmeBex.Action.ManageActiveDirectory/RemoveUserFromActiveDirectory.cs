/*
 * Workflow action that deletes a user account from Active Directory by logon name. The input
 * carries only the logon name, which the constructor copies; ActionBody validates it, builds the
 * LDAP path from the stored ADOptions, and awaits ADUtils.DeleteUser with the stored LoginPassAD.
 * The output adds no fields of its own, and Succeded is set only after the deletion completes.
 */
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using WelteNo.Common;
using WelteNo.Common.ActiveDirectory;

namespace WelteNo
{
    public class RemoveUserFromActiveDirectoryInput : WFActionInput
    {
        public string LogonName { get; set; }
    }

    public class RemoveUserFromActiveDirectoryOutput : WFActionOutput
    {
        public RemoveUserFromActiveDirectoryOutput()
            : base()
        {
        }
    }

    [WFAction(ID = "{BBD76F55-1102-4DA7-AF02-F10AD2727260}")]
    public class RemoveUserFromActiveDirectory : DirectActionWF<RemoveUserFromActiveDirectoryInput, RemoveUserFromActiveDirectoryOutput>
    {
        public string LogonName { get; set; }

        [WFStoreProperty]
        public string LoginPassAD { get; set; }

        [WFStoreProperty]
        public ADOptions ADOptions { get; set; }

        public RemoveUserFromActiveDirectory(RemoveUserFromActiveDirectoryInput input) : base(input)
        {
            this.LogonName = input.LogonName;
        }

        /// <summary>
        /// Unlike the other actions here, the blank-name check comes before the domain check, so a
        /// blank LogonName raises ParameterEmptyException even on an off-domain machine.
        /// </summary>
        protected void ValidateArguments()
        {
            if (string.IsNullOrWhiteSpace(LogonName))
            {
                throw new ParameterEmptyException(nameof(LogonName));
            }

            if (!ADUtils.IsLocalMachineInDomain())
            {
                throw new HweException("The local machine is not on the domain.");
            }
        }

        protected override async Task<RemoveUserFromActiveDirectoryOutput> ActionBody()
        {
            ValidateArguments();

            var ldapPath = CommonUtils.GetLdapPath(ADOptions.Forest, ADOptions.ForestName);

            await new ADUtils(LoginPassAD).DeleteUser(ldapPath, LogonName);

            var output = new RemoveUserFromActiveDirectoryOutput();
            output.Succeded = true;

            return output;
        }
    }
}
